/*
 * Carries one encounter's social history as a data contract. It opens with stamps and keys, then
 * string answers tagged by column, grouped by topic: language, education, hazards, military,
 * marriage and children, support, tobacco, caffeine, exercise, hobbies, diet, pets, sleep,
 * religion, home safety, travel, advance directives and alcohol. Marital status and religion
 * follow, then four enum and three bool members with no Column tag. Because almost every answer is
 * a string, counts, dates and yes/no options arrive as stored text and must be parsed by their
 * reader.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The social history recorded at one encounter (template table social_hx_, with the person's
    /// marital status and religion). Template answers are kept as stored text; the coded answers
    /// are typed.
    /// </summary>
    [DataContract(Name = "PatientSocialHistory", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientSocialHistory : IExtensibleDataObject
    {
        /// <summary>
        /// Members sent by a newer contract are kept here, so they are written back out unchanged.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Stamps come first, and each DateTime is paired with an int zone member, create before
        /// modify.
        /// </summary>
        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }
        [DataMember, Column("create_timestamp_tz")]
        public int CreateTimestampTz { get; set; }
        [DataMember, Column("created_by")]
        public int CreatedBy { get; set; }
        [DataMember, Column("modify_timestamp")]
        public DateTime ModifyTimestamp { get; set; }
        [DataMember, Column("modify_timestamp_tz")]
        public int ModifyTimestampTz { get; set; }
        [DataMember, Column("modified_by")]
        public int ModifiedBy { get; set; }
        /// <summary>
        /// The enterprise, practice, person and encounter keys; EncounterId ties this record to the
        /// single encounter it was taken at.
        /// </summary>
        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }
        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }
        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }
        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }
        [DataMember, Column("language_at_home")]
        public string LanguageAtHome { get; set; }
        [DataMember, Column("birthplace")]
        public string Birthplace { get; set; }
        /// <summary>
        /// The opt_ and txt_ prefixes belong only to the column names; the Column string must match
        /// the stored name exactly, while the property name is free to differ.
        /// </summary>
        [DataMember, Column("opt_right_left_hnd")]
        public string Handedness { get; set; }
        [DataMember, Column("education_level")]
        public string EducationLevel { get; set; }
        [DataMember, Column("txt_bh_degree")]
        public string Degree { get; set; }
        [DataMember, Column("txt_bh_degree_country")]
        public string DegreeCountry { get; set; }
        /// <summary>
        /// Hazard1 and Hazard2 are two fixed slots, so a third hazard has no place in this type.
        /// </summary>
        [DataMember, Column("hazard1")]
        public string Hazard1 { get; set; }
        [DataMember, Column("hazard2")]
        public string Hazard2 { get; set; }
        /// <summary>
        /// All nine military members are strings, so years served, for one, arrive as text and not
        /// as an int.
        /// </summary>
        [DataMember, Column("opt_military_experience")]
        public string MilitaryExperience { get; set; }
        [DataMember, Column("txt_military_type")]
        public string MilitaryType { get; set; }
        [DataMember, Column("txt_military_branch")]
        public string MilitaryBranch { get; set; }
        [DataMember, Column("txt_military_years_served")]
        public string MilitaryYearsServed { get; set; }
        [DataMember, Column("txt_military_discharge_type")]
        public string MilitaryDischargeType { get; set; }
        [DataMember, Column("opt_military_stat_overseas")]
        public string MilitaryStatOverseas { get; set; }
        [DataMember, Column("txt_military_overseas_where")]
        public string MilitaryOverseasWhere { get; set; }
        [DataMember, Column("opt_military_noise_exp")]
        public string MilitaryNoiseExp { get; set; }
        [DataMember, Column("opt_military_biohazard_exp")]
        public string MilitaryBiohazardExp { get; set; }
        /// <summary>
        /// PrevWidowTimes, PrevDivorceTimes, NumberSons and NumberDaughter hold counts as strings,
        /// so parse them before adding. For example, sons "2" plus daughters "1" gives "21" when
        /// added as strings.
        /// </summary>
        [DataMember, Column("previous_widowed")]
        public string PreviousWidowed { get; set; }
        [DataMember, Column("prev_widow_times")]
        public string PrevWidowTimes { get; set; }
        [DataMember, Column("previous_divorce")]
        public string PreviousDivorce { get; set; }
        [DataMember, Column("prev_divorce_times")]
        public string PrevDivorceTimes { get; set; }
        [DataMember, Column("children")]
        public string Children { get; set; }
        [DataMember, Column("number_sons")]
        public string NumberSons { get; set; }
        [DataMember, Column("number_daughter")]
        public string NumberDaughter { get; set; }
        [DataMember, Column("txt_support_netwk_comments")]
        public string SupportNetworkComments { get; set; }
        /// <summary>
        /// The column name txt_suuport_network must be kept exactly as stored; the property name
        /// SupportNetwork does not decide the column.
        /// </summary>
        [DataMember, Column("txt_suuport_network")]
        public string SupportNetwork { get; set; }
        [DataMember, Column("txt_primary_res_comments")]
        public string PrimaryResidenceComments { get; set; }
        /// <summary>
        /// PackPerDay, YearsSmoked and PackYears are separate strings, and nothing here derives
        /// PackYears from the other two, so changing PackPerDay leaves PackYears as it was.
        /// </summary>
        [DataMember, Column("tobacco_type")]
        public string TobaccoType { get; set; }
        [DataMember, Column("pack_per_day")]
        public string PackPerDay { get; set; }
        [DataMember, Column("txt_unit")]
        public string TobaccoUnit { get; set; }
        [DataMember, Column("Yrs_Smoked")]
        public string YearsSmoked { get; set; }
        [DataMember, Column("packyears")]
        public string PackYears { get; set; }
        [DataMember, Column("opt_current_past")]
        public string TobaccoCurrentPast { get; set; }
        [DataMember, Column("tobaccoQuit")]
        public string TobaccoQuit { get; set; }
        /// <summary>
        /// TobaccoDateStopped is a string, not a DateTime, so no MinValue rule applies and an unset
        /// date is null or empty.
        /// </summary>
        [DataMember, Column("tobacco_date_stop")]
        public string TobaccoDateStopped { get; set; }
        [DataMember, Column("txt_prd_tobac_free")]
        public string TobaccoFreePeriod { get; set; }
        [DataMember, Column("txt_reason_relapse")]
        public string TobaccoRelapseReason { get; set; }
        [DataMember, Column("passiveSmoke")]
        public string PassiveSmoke { get; set; }
        /// <summary>
        /// TobaccoSummary is stored text of its own and is not built from the tobacco members here.
        /// </summary>
        [DataMember, Column("txt_concat")]
        public string TobaccoSummary { get; set; }
        /// <summary>
        /// CaffeineYes is text rather than a bool, and its two type slots and per-day amount are
        /// strings as well.
        /// </summary>
        [DataMember, Column("caffeine_yes")]
        public string CaffeineYes { get; set; }
        [DataMember, Column("caffeine_type")]
        public string CaffeineType { get; set; }
        [DataMember, Column("caffeine_type2")]
        public string CaffeineType2 { get; set; }
        [DataMember, Column("caffeine_per_day")]
        public string CaffeinePerDay { get; set; }
        [DataMember, Column("activity_level")]
        public string ActivityLevel { get; set; }
        /// <summary>
        /// The column name helath_club_mbr is kept exactly as stored for HealthClubMember.
        /// </summary>
        [DataMember, Column("helath_club_mbr")]
        public string HealthClubMember { get; set; }
        [DataMember, Column("exercise_freq")]
        public string ExerciseFreq { get; set; }
        /// <summary>
        /// ExerciseHoursPerWeek is a string, so no numeric range is enforced on it here.
        /// </summary>
        [DataMember, Column("exerciseHrsWk")]
        public string ExerciseHoursPerWeek { get; set; }
        [DataMember, Column("exercise_type")]
        public string ExerciseType { get; set; }
        [DataMember, Column("exerciseType2")]
        public string ExerciseType2 { get; set; }
        [DataMember, Column("exerciseType3")]
        public string ExerciseType3 { get; set; }
        /// <summary>
        /// More fixed slots: three hobbies, five diet entries and three exercise types, and extra
        /// entries have nowhere to go.
        /// </summary>
        [DataMember, Column("hobby1")]
        public string Hobby1 { get; set; }
        [DataMember, Column("hobby2")]
        public string Hobby2 { get; set; }
        [DataMember, Column("hobby3")]
        public string Hobby3 { get; set; }
        [DataMember, Column("diet_hx1")]
        public string DietHx1 { get; set; }
        [DataMember, Column("diet_hx2")]
        public string DietHx2 { get; set; }
        [DataMember, Column("diet_hx3")]
        public string DietHx3 { get; set; }
        [DataMember, Column("diet_hx4")]
        public string DietHx4 { get; set; }
        [DataMember, Column("diet_hx5")]
        public string DietHx5 { get; set; }
        /// <summary>
        /// Pet answers start with Animals and go through birds, dogs, rodents and reptiles;
        /// OtherAnimals is mapped from the column named just other.
        /// </summary>
        [DataMember, Column("animals")]
        public string Animals { get; set; }
        [DataMember, Column("birds")]
        public string Birds { get; set; }
        [DataMember, Column("dogs")]
        public string Dogs { get; set; }
        [DataMember, Column("rodents")]
        public string Rodents { get; set; }
        [DataMember, Column("reptiles")]
        public string Reptiles { get; set; }
        [DataMember, Column("other")]
        public string OtherAnimals { get; set; }
        [DataMember, Column("txt_pets_doc_txt")]
        public string PetsComments { get; set; }
        [DataMember, Column("animals_clean")]
        public string AnimalsClean { get; set; }
        [DataMember, Column("opt_sleep")]
        public string Sleep { get; set; }
        /// <summary>
        /// The column name opt_religious_affillation is kept as stored, and ReligiousAffiliation is
        /// a separate member from Religion near the end.
        /// </summary>
        [DataMember, Column("opt_religious_affillation")]
        public string ReligiousAffiliation { get; set; }
        [DataMember, Column("opt_practice_religion")]
        public string PracticeReligion { get; set; }
        [DataMember, Column("opt_spiritual_beliefs")]
        public string SpiritualBeliefs { get; set; }
        [DataMember, Column("opt_importance_spirituality")]
        public string ImportanceOfSpirituality { get; set; }
        /// <summary>
        /// Home safety answers are strings, so a yes/no reads as stored text, unlike the typed
        /// members at the end.
        /// </summary>
        [DataMember, Column("smoke_detectors")]
        public string SmokeDetectors { get; set; }
        [DataMember, Column("co_detectors")]
        public string CoDetectors { get; set; }
        [DataMember, Column("homeHeating")]
        public string HomeHeating { get; set; }
        [DataMember, Column("firearms_yes")]
        public string Firearms { get; set; }
        [DataMember, Column("transfusion_yes")]
        public string Transfusion { get; set; }
        /// <summary>
        /// TravelOutOfStateWhere and TravelOutOfCountryWhere hold place text, while the bools
        /// TravelOutOfState and TravelOutOfCountry at the end are separate members, so nothing
        /// keeps a bool and its text in step. The column name txt_travel_out_counrty is kept
        /// exactly as stored.
        /// </summary>
        [DataMember, Column("txt_travel_out_state")]
        public string TravelOutOfStateWhere { get; set; }
        [DataMember, Column("txt_travel_out_counrty")]
        public string TravelOutOfCountryWhere { get; set; }
        [DataMember, Column("txt_travel_rgn")]
        public string TravelRegion { get; set; }
        [DataMember, Column("txt_travel_exposure")]
        public string TravelExposureDetail { get; set; }
        /// <summary>
        /// DirectivesReviewedDate is a string, like the other dates in this type.
        /// </summary>
        [DataMember, Column("dt_directives_reviewed")]
        public string DirectivesReviewedDate { get; set; }
        /// <summary>
        /// Each of the seven advance-directive choices, from none to health care proxy, is its own
        /// string member, so more than one can be set at once.
        /// </summary>
        [DataMember, Column("ADR_none")]
        public string AdvanceDirectiveNone { get; set; }
        [DataMember, Column("ADR_refused")]
        public string AdvanceDirectiveRefused { get; set; }
        [DataMember, Column("ADR_DNR")]
        public string AdvanceDirectiveDnr { get; set; }
        [DataMember, Column("ADR_livingwill")]
        public string AdvanceDirectiveLivingWill { get; set; }
        [DataMember, Column("ADR_life_support")]
        public string AdvanceDirectiveLifeSupport { get; set; }
        [DataMember, Column("ADR_Attorney")]
        public string AdvanceDirectiveAttorney { get; set; }
        [DataMember, Column("ADR_hcproxy")]
        public string AdvanceDirectiveHealthCareProxy { get; set; }
        /// <summary>
        /// ProxyName is a separate string, and nothing ties it to AdvanceDirectiveHealthCareProxy.
        /// </summary>
        [DataMember, Column("proxy_name")]
        public string ProxyName { get; set; }
        [DataMember, Column("ADR_incremented")]
        public string AdvanceDirectiveIncremented { get; set; }
        [DataMember, Column("ADR_sum_discussed")]
        public string AdvanceDirectiveSummaryDiscussed { get; set; }
        [DataMember, Column("comments")]
        public string Comments { get; set; }
        /// <summary>
        /// These alcohol detail members are strings; the yes/no answer itself is the typed
        /// AlcoholUsage member at the end.
        /// </summary>
        [DataMember, Column("etoh_date_stopped")]
        public string AlcoholDateStopped { get; set; }
        [DataMember, Column("alcoholType")]
        public string AlcoholType { get; set; }
        [DataMember, Column("etohfrequency")]
        public string AlcoholFrequency { get; set; }
        [DataMember, Column("last_alcoholic_bev")]
        public string LastAlcoholicBeverage { get; set; }
        [DataMember, Column("amount_per_day")]
        public string AlcoholAmountPerDay { get; set; }
        /// <summary>
        /// MaritalStatus and Religion are the last column-tagged members, and every member after
        /// them has no Column tag.
        /// </summary>
        [DataMember, Column("marital_status")]
        public string MaritalStatus { get; set; }
        [DataMember, Column("religion")]
        public string Religion { get; set; }
        /// <summary>
        /// Tobacco use, from tobacco_yes.
        /// </summary>
        [DataMember]
        public TobaccoUsage TobaccoUsage { get; set; }
        /// <summary>
        /// Alcohol use, from alcohol_yes.
        /// </summary>
        [DataMember]
        public AlcoholUsage AlcoholUsage { get; set; }
        /// <summary>
        /// Radon tested in the home, from radon.
        /// </summary>
        [DataMember]
        public RadonInHome RadonInHome { get; set; }
        /// <summary>
        /// Seat belt use, from seat_belts.
        /// </summary>
        [DataMember]
        public SeatBeltsUsage SeatBeltsUsage { get; set; }
        /// <summary>
        /// True when travelState is 1.
        /// </summary>
        [DataMember]
        public bool TravelOutOfState { get; set; }
        /// <summary>
        /// True when travelCountry is 1.
        /// </summary>
        [DataMember]
        public bool TravelOutOfCountry { get; set; }
        /// <summary>
        /// True when chk_travelexposure is 1.
        /// </summary>
        [DataMember]
        public bool TravelExposure { get; set; }
    }
}
