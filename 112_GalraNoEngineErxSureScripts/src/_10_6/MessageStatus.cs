/*
 * Holds a status code with a description and a description code, all starting as empty strings.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class MessageStatus 
	{
		public string DescriptionCode
		{
			get;
			set;
		}
		public string Description
		{
			get;
			set;
		}
		public string Code
		{
			get;
			set;
		}

		public MessageStatus()
		{
			Code = string.Empty;
			Description = string.Empty;
			DescriptionCode = string.Empty;
		}
	}
}
