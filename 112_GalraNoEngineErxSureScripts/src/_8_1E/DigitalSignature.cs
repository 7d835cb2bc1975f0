/*
 * Holds the parts of a signature as strings (certificate data, signature value and digest value)
 * together with the kind of certificate used. The strings start empty and the certificate type
 * starts as None.
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class DigitalSignature
	{
		#region Properties

		public string X509Data { get; set; }

        public string SignatureValue { get; set; }

        public string DigestValue { get; set; }

        public enum SigningCertificateTypeEnum
        {
            None,
            Provider,
            Practice,
            Application
        };

        public SigningCertificateTypeEnum CertificateType { get; set; }
       
        #endregion

        #region Constructors

        public DigitalSignature()
        {
            DigestValue = string.Empty;
            SignatureValue = string.Empty;
            X509Data = string.Empty;
            CertificateType = SigningCertificateTypeEnum.None;
        }
        #endregion
	}
}
