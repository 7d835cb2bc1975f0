/*
 * Carries one encounter's pediatric social history between service and caller. Each property pairs
 * a DataMember, which DataContractSerializer writes under the property name, with a Column
 * attribute naming the table column it is read from or written to. Audit fields come first, then
 * the enterprise, practice, person and encounter keys, then the template answers, all held as
 * strings. The closing child care dictionary has a DataMember but no Column attribute, so it is
 * not tied to a single column of the row. ExtensionData lets members this contract does not know
 * survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The pediatric social history recorded at one encounter (template table social_hx_peds_, with
    /// the animal answers of the review of systems). Template answers are kept as stored text.
    /// </summary>
    [DataContract(Name = "PatientSocialPedsHistory", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientSocialPedsHistory : IExtensibleDataObject
    {
        /// <summary>
        /// Required by IExtensibleDataObject: the serializer puts members it does not recognise
        /// here, so a newer caller's extra fields are written back out unchanged. It carries
        /// neither a DataMember nor a Column attribute.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Each audit time is split into a DateTime and a separate int column ending in _tz.
        /// Nothing here combines the two, so read and write them together.
        /// </summary>
        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }
        [DataMember, Column("create_timestamp_tz")]
        public int CreateTimestampTz { get; set; }
        /// <summary>
        /// CreatedBy and ModifiedBy hold int ids, whereas PersonId and EncounterId below hold
        /// Guids.
        /// </summary>
        [DataMember, Column("created_by")]
        public int CreatedBy { get; set; }
        [DataMember, Column("modify_timestamp")]
        public DateTime ModifyTimestamp { get; set; }
        [DataMember, Column("modify_timestamp_tz")]
        public int ModifyTimestampTz { get; set; }
        [DataMember, Column("modified_by")]
        public int ModifiedBy { get; set; }
        /// <summary>
        /// Enterprise and practice ids are strings, so comparisons on them are text comparisons and
        /// leading zeros are kept.
        /// </summary>
        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }
        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }
        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }
        /// <summary>
        /// Property and column names differ here and in other places (enc_id, secondary_res,
        /// learningDisab). The Column string picks the column and the property name is the
        /// serialized member name, so renaming either side changes a different contract.
        /// </summary>
        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }
        [DataMember, Column("primary_residence")]
        public string PrimaryResidence { get; set; }
        [DataMember, Column("secondary_res")]
        public string SecondaryResidence { get; set; }
        [DataMember, Column("daycareName")]
        public string DaycareName { get; set; }
        [DataMember, Column("passiveSmokeDetail")]
        public string PassiveSmokeDetail { get; set; }
        [DataMember, Column("parentOccupation1")]
        public string ParentOccupation1 { get; set; }
        /// <summary>
        /// Column strings mix snake_case, camelCase and prefixed styles. Keep each one character
        /// for character, because it is the only link between a property and its column.
        /// </summary>
        [DataMember, Column("txt_prnt_guardian_1")]
        public string ParentGuardian1 { get; set; }
        [DataMember, Column("parentOccupation2")]
        public string ParentOccupation2 { get; set; }
        [DataMember, Column("txt_prnt_guardian_2")]
        public string ParentGuardian2 { get; set; }
        [DataMember, Column("parentRelationship")]
        public string ParentRelationship { get; set; }
        [DataMember, Column("relationFamilyFri")]
        public string RelationFamilyFriends { get; set; }
        [DataMember, Column("relationTeacher")]
        public string RelationTeacher { get; set; }
        [DataMember, Column("relationFriend")]
        public string RelationFriend { get; set; }
        [DataMember, Column("relationSexes")]
        public string RelationSexes { get; set; }
        [DataMember, Column("relationsGeneral")]
        public string RelationsGeneral { get; set; }
        [DataMember, Column("relationsConcerns")]
        public string RelationsConcerns { get; set; }
        [DataMember, Column("relationSiblings")]
        public string RelationSiblings { get; set; }
        [DataMember, Column("home_neighborhood")]
        public string HomeNeighborhood { get; set; }
        [DataMember, Column("home_type")]
        public string HomeType { get; set; }
        [DataMember, Column("home_age")]
        public string HomeAge { get; set; }
        [DataMember, Column("home_privacy")]
        public string HomePrivacy { get; set; }
        [DataMember, Column("home_safe")]
        public string HomeSafe { get; set; }
        [DataMember, Column("water_well")]
        public string WaterWell { get; set; }
        [DataMember, Column("water_city")]
        public string WaterCity { get; set; }
        [DataMember, Column("water_chlorine")]
        public string WaterChlorine { get; set; }
        [DataMember, Column("fluoridated")]
        public string Fluoridated { get; set; }
        [DataMember, Column("home_lead")]
        public string HomeLead { get; set; }
        [DataMember, Column("helmet")]
        public string Helmet { get; set; }
        [DataMember, Column("schoolName")]
        public string SchoolName { get; set; }
        [DataMember, Column("schoolLevel")]
        public string SchoolLevel { get; set; }
        [DataMember, Column("gradesEarned")]
        public string GradesEarned { get; set; }
        /// <summary>
        /// LearningDisabilityIndicator (learningDisab) and LearnDisability (learnDisability) are
        /// two separate columns with near-identical names. Check the Column string before editing
        /// either one.
        /// </summary>
        [DataMember, Column("learningDisab")]
        public string LearningDisabilityIndicator { get; set; }
        [DataMember, Column("learnDisability")]
        public string LearnDisability { get; set; }
        [DataMember, Column("specialNeeds")]
        public string SpecialNeeds { get; set; }
        [DataMember, Column("specialNeedsType")]
        public string SpecialNeedsType { get; set; }
        [DataMember, Column("giftProgram")]
        public string GiftProgram { get; set; }
        [DataMember, Column("school_grade_level")]
        public string SchoolGradeLevel { get; set; }
        /// <summary>
        /// RepeatedGrades maps opt_repeated_grades, and RepeatedGrade, one letter shorter, maps
        /// txt_repeated_grade. The detail column follows as a third, separate field.
        /// </summary>
        [DataMember, Column("opt_repeated_grades")]
        public string RepeatedGrades { get; set; }
        [DataMember, Column("txt_repeated_grade")]
        public string RepeatedGrade { get; set; }
        [DataMember, Column("txt_repeated_grade_detail")]
        public string RepeatedGradeDetail { get; set; }
        [DataMember, Column("opt_suspended")]
        public string Suspended { get; set; }
        [DataMember, Column("txt_suspended_detail")]
        public string SuspendedDetail { get; set; }
        [DataMember, Column("opt_like_school")]
        public string LikesSchool { get; set; }
        [DataMember, Column("opt_truancy")]
        public string Truancy { get; set; }
        [DataMember, Column("sleep_naps")]
        public string SleepNaps { get; set; }
        [DataMember, Column("sleep_parents")]
        public string SleepParents { get; set; }
        [DataMember, Column("sleepQuality")]
        public string SleepQuality { get; set; }
        [DataMember, Column("sleep_adequate")]
        public string SleepAdequate { get; set; }
        [DataMember, Column("sleepNightmares")]
        public string SleepNightmares { get; set; }
        /// <summary>
        /// Counts such as exercise hours and TV per day are stored as text, not numbers. An empty
        /// or non-numeric answer can arrive, and callers must parse it themselves.
        /// </summary>
        [DataMember, Column("exerciseHrsDay")]
        public string ExerciseHoursPerDay { get; set; }
        [DataMember, Column("tvPerDay")]
        public string TvPerDay { get; set; }
        [DataMember, Column("animals_at_home")]
        public string AnimalsAtHome { get; set; }
        /// <summary>
        /// AnimalsHome1 and AnimalsHome2 are independent columns, and the class sets no rule tying
        /// them to AnimalsAtHome.
        /// </summary>
        [DataMember, Column("animals_home1")]
        public string AnimalsHome1 { get; set; }
        [DataMember, Column("animals_home2")]
        public string AnimalsHome2 { get; set; }
        /// <summary>
        /// Days per week each named child care provider looks after the child.
        /// </summary>
        [DataMember]
        public Dictionary<ChildCareProvider, int> ChildCareProvidersDaysPerWeek { get; set; }
    }
}
