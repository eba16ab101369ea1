// Stand-in for the central server's vendor list: whose branding the server runs.
namespace CentralServer
{
    public enum Vendors
    {
        Garvanex = 1,
    }
}
