// Stand-in for Windows.ApplicationModel.Store: a billing service with which nothing ever gets bought.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Store
{
    public static class CurrentApp
    {
        private static readonly LicenseInformation _licenseInformation = new LicenseInformation();

        /// <summary>
        /// One object is shared by the whole process, and its licenses change only through
        /// ActivateProductForTest and ResetForTest; the real CurrentApp reads them from the
        /// installed app's store license.
        /// </summary>
        public static LicenseInformation LicenseInformation
        {
            get { return _licenseInformation; }
        }

        // The purchase dialog closes with nothing bought: an empty receipt, no license change.
        public static Task<string> RequestProductPurchaseAsync(string productId)
        {
            return Task.FromResult("");
        }

        internal static void ActivateProductForTest(string productId)
        {
            _licenseInformation.Licenses.Activate(productId);
        }

        internal static void ResetForTest()
        {
            _licenseInformation.Licenses.Clear();
        }
    }

    public sealed class LicenseInformation
    {
        internal readonly LicenseTable Licenses = new LicenseTable();

        internal LicenseInformation()
        {
        }

        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses
        {
            get { return Licenses; }
        }
    }

    public sealed class ProductLicense
    {
        internal ProductLicense(bool isActive)
        {
            IsActive = isActive;
        }

        public bool IsActive { get; }
    }

    // Licenses by product id; an unknown id reads as an inactive license.
    internal sealed class LicenseTable : ReadOnlyDictionary<string, ProductLicense>, IReadOnlyDictionary<string, ProductLicense>
    {
        internal LicenseTable()
            : base(new Dictionary<string, ProductLicense>())
        {
        }

        ProductLicense IReadOnlyDictionary<string, ProductLicense>.this[string key]
        {
            get { return ContainsKey(key) ? this[key] : new ProductLicense(false); }
        }

        internal void Activate(string productId)
        {
            Dictionary[productId] = new ProductLicense(true);
        }

        internal void Clear()
        {
            Dictionary.Clear();
        }
    }
}
