// Stand-in for the central server's product types: the edition a server runs, given by its licence (the stand-in
// server has none).
using System.ComponentModel;

namespace CentralServer
{
    public enum ProductTypes
    {
        [Description("No licence")]
        Unlicensed = 0,
    }
}
