/*
 * Holds the certificate data, signature and digest text of a signature along with the kind of
 * certificate that signed it; a new one is empty with type None.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class DigitalSignature
	{
		public string X509Data
		{
			get;
			set;
		}
		public string SignatureValue
		{
			get;
			set;
		}
		public string DigestValue
		{
			get;
			set;
		}
		public SigningCertificateTypeEnum CertificateType
		{
			get;
			set;
		}
		public enum SigningCertificateTypeEnum
		{
			None,
			Provider,
			Practice,
			Application
		}

		public DigitalSignature()
		{
			DigestValue = string.Empty;
			SignatureValue = string.Empty;
			X509Data = string.Empty;
			CertificateType = SigningCertificateTypeEnum.None;
		}
	}
}
