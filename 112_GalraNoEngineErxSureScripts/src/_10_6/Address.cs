/*
 * Holds a postal address as plain strings and formats it for display; every field starts as an
 * empty string, and PlaceLocationQualifier is stored but never printed.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class Address
    {
        public Address()
        {
            AddressLine1 = string.Empty;
            AddressLine2 = string.Empty;
            City = string.Empty;
            State = string.Empty;
            Zip = string.Empty;
            PlaceLocationQualifier = string.Empty;
        }

        public string AddressLine1
        {
            get;
            set;
        }
        public string AddressLine2
        {
            get;
            set;
        }
        public string City
        {
            get;
            set;
        }
        public string State
        {
            get;
            set;
        }
        public string Zip
        {
            get;
            set;
        }
        public string PlaceLocationQualifier
        {
            get;
            set;
        }
        /// <summary>
        /// Builds up to three display lines and skips each empty part: line one and line two each
        /// end in a newline, then City, State and Zip share the last line. For example "12 Main
        /// St", an empty line two, "Springfield", "IL" and "62701" give "12 Main St\nSpringfield,
        /// IL 62701". With Zip empty, the result keeps a trailing space after the state.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(AddressLine1))
            {
                sb.AppendFormat("{0}\n", AddressLine1);
            }

            if (!string.IsNullOrEmpty(AddressLine2))
            {
                sb.AppendFormat("{0}\n", AddressLine2);
            }

            if (!string.IsNullOrEmpty(City))
            {
                sb.AppendFormat("{0}, ", City);
            }

            if (!string.IsNullOrEmpty(State))
            {
                sb.AppendFormat("{0} ", State);
            }

            if (!string.IsNullOrEmpty(Zip))
            {
                sb.Append(Zip);
            }

            return sb.ToString();
        }
    }
}
