// Stand-in for the central server's product types: the edition a server runs, given by its licence.
using System.ComponentModel;

namespace CentralServer
{
    public enum ProductTypes
    {
        [Description("No licence")]
        Unlicensed = 0,

        [Description("Full HD (free)")]
        FreeFullHd = 1,

        [Description("Trial")]
        Trial = 2,

        [Description("Evaluation")]
        Evaluation = 3,

        [Description("Professional")]
        Professional = 4,
    }
}
