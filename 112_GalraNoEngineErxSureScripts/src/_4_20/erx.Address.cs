/*
 * Holds a postal address as five strings, all set to empty by the constructor so none starts null,
 * and renders them as multi-line text in ToString.
 */
using System;
using System.Text;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    public class Address
    {
        public Address()
        {
            AddressLine1 = String.Empty;
            AddressLine2 = String.Empty;
            City = String.Empty;
            State = String.Empty;
            Zip = String.Empty;
        }   
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        /// <summary>
        /// Each part is written only when it is non-null and non-empty. Street lines end with "\n",
        /// City is followed by ", " and State by a space. So City C, State S and Zip Z give "C, S
        /// Z", and an address with every part empty gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder theAddress = new StringBuilder();
            if (!string.IsNullOrEmpty(AddressLine1))
                theAddress.AppendFormat("{0}\n", AddressLine1);

            if (!String.IsNullOrEmpty(AddressLine2))
                theAddress.AppendFormat("{0}\n", AddressLine2);
            if (!String.IsNullOrEmpty(City))
                theAddress.AppendFormat("{0}, ", City);
            if (!String.IsNullOrEmpty(State))
                theAddress.AppendFormat("{0} ", State);
            if (!String.IsNullOrEmpty(Zip))
                theAddress.Append(Zip);
            return theAddress.ToString();
        }
    }
}
