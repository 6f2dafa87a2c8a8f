using System;
using Privobex.Licensing;

namespace Privobex.ProGet.Licensing
{
    public class ProGetLicenseKey : ProGetLicenseKeyBase<Entry>
    {
        private void ValidateBetween(int a, int min, int max)
        {
            if (a < min || a > max) throw new InvalidOperationException();
        }

        public ProGetLicenseKey(string key) : base(GetKeyBytes(key))
        {
            Crc24.ValidateCrc();

            this.ValidateBetween(this.CustomerId, 10000, 65500);
            this.ValidateBetween(this.ExpiresDateYear, 11, 64);
            this.ValidateBetween(this.CreatedDateYear, 11, 64);
            this.ValidateBetween(this.MajorVersion, 0, 15);
            if (this.ProductCode != 1) throw new InvalidOperationException();

            var expiresDT = new DateTime(2000 + this.ExpiresDateYear, this.ExpiresDateMonth, this.ExpiresDateDay);
            var createdDT = new DateTime(2000 + this.CreatedDateYear, this.CreatedDateMonth, this.CreatedDateDay);
        }
    }
}
