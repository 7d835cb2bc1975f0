/*
 * Lists the three kinds a Resource can be: Person, Place and Thing.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Appointments
{
	[DataContract( Namespace = "GalraNo.Contract.Appointments", Name = "ResourceType" )]
	public enum ResourceType
	{
		[EnumMember]
		Person,
		[EnumMember]
		Place,
		[EnumMember]
		Thing
	}
}
