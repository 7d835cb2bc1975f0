/*
 * The mobile sign-off comment that AddSignOffComment takes, made of the note text and a length.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	[DataContract(Name = "SignOffComment", Namespace = "GalraNo.Contract.Mobile.ProviderApprovalQueue")]
	public class SignOffComment : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public string NoteText { get; set; }

		/// <summary>
		/// Set on its own; nothing here keeps it equal to NoteText.Length.
		/// </summary>
		[DataMember]
		public int NoteTextLength { get; set; }
	}
}
