/*
 * Holds one user's signature annotation and watermark settings, bound from epm_user_pref columns
 * and sent over the service contract. It does not implement IExtensibleDataObject, so members it
 * does not declare are dropped on deserialization.
 */
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ElectronicContentLib
{
    /// <summary>
    /// A user's settings for signature annotations and watermarks (epm_user_pref).
    /// </summary>
    [DataContract(Name = "AnnotationPreferences", Namespace = "GalraNo.Contract.ElectronicContentLib")]
    public class AnnotationPreferences
    {
        /// <summary>
        /// Reads 0 when no value was set.
        /// </summary>
        [DataMember, Column("annotation_font_size")]
        public int AnnotationFontSize { get; set; }

        [DataMember, Column("annotation_font")]
        public string AnnotationFont { get; set; }

        /// <summary>
        /// The color is kept as text, in its stored form.
        /// </summary>
        [DataMember, Column("annotation_color")]
        public string AnnotationColor { get; set; }

        [DataMember, Column("single_click_signature_ind")]
        public bool SingleClickSignatureInd { get; set; }

        [DataMember, Column("disable_signature_warning_ind")]
        public bool DisableSignatureWarningInd { get; set; }

        [DataMember, Column("spool_each_page_ind")]
        public bool SpoolEachPageInd { get; set; }

        /// <summary>
        /// A separate flag column beside DefaultWatermarkText; each is set on its own.
        /// </summary>
        [DataMember, Column("default_watermark_text_ind")]
        public bool DefaultWatermarkTextInd { get; set; }

        [DataMember, Column("default_watermark_text")]
        public string DefaultWatermarkText { get; set; }
    }
}
