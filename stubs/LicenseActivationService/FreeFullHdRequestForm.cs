// Stand-in for the licence server's request contract: who asks for a free Full HD or trial licence.
namespace CentralServer.ServiceContracts
{
    public class FreeFullHdRequestForm
    {
        public string Name { get; set; }

        public string Company { get; set; }

        public string Email { get; set; }
    }
}
