// Stand-in for the central server's information helper: what the server says about its product.
namespace CentralServer
{
    public static class InformationHelper
    {
        /// <summary>The edition the server runs: that of its licence, unlicensed without one it can read.</summary>
        public static ProductTypes GetServerProductType()
        {
            var license = ServerHelpers.CheckServer() ? ServerHelpers.GetLicense() : null;
            return license != null ? license.ProductType : ProductTypes.Unlicensed;
        }

        /// <summary>The vendor whose branding the server runs, as its number.</summary>
        public static int GetServerProductVendor()
        {
            return (int)Vendors.Garvanex;
        }
    }
}
