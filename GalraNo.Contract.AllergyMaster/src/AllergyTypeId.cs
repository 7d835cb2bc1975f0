namespace GalraNo.Contract.AllergyMaster
{
    /// <summary>
    /// The id of an allergy type, as held by the allergy type list (values are cast from its
    /// type ids; the list, not this enum, names them).
    /// </summary>
    public enum AllergyTypeId
    {
    }
}
