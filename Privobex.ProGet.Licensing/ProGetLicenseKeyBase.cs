using System;
using Privobex.Licensing;

namespace Privobex.ProGet.Licensing
{
    public abstract class ProGetLicenseKeyBase<T> : LicenseKeyBase
       where T : Entry
    {
        public DateTime? ExpiresDate
        {
            get
            {
                var dt = new DateTime(2000 + ExpiresDateYear, ExpiresDateMonth, ExpiresDateDay);
                if (dt < new DateTime(2050, 1, 1)) return dt;

                return null;
            }
        }

        protected ProGetLicenseKeyBase(byte[] data)
            : base(data)
        {
            if (this.Data.Length != 160) throw new ArgumentException("data");

            this.MajorVersion = this.NewEntry<T>(5, 4);
            this.MinorVersion = this.NewEntry<T>(9, 4);
            this.LicenseType = this.NewEntry<T>(67, 2);
            this.CustomerId = this.NewEntry<T>(69, 16);
            this.ExpiresDateYear = this.NewEntry<T>(85, 6);
            this.ExpiresDateMonth = this.NewEntry<T>(91, 4);
            this.ExpiresDateDay = this.NewEntry<T>(95, 5);
            this.CreatedDateYear = this.NewEntry<T>(100, 6);
            this.CreatedDateMonth = this.NewEntry<T>(106, 4);
            this.CreatedDateDay = this.NewEntry<T>(110, 5);
            this.ProductCode = this.NewEntry<T>(115, 4);
            this.Crc24 = this.NewCrc24Entry(130);
        }

        private T2 NewEntry<T2>(int startIndex, int length)
            where T2 : T
        {
            return (T2)(Object)this.NewEntry(startIndex, length);
        }
    }
}
