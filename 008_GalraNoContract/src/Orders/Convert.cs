/*
 * Translates order and result values between the contract's strongly typed enums and the single
 * characters or strings of the older representation. Each concept gets a parse method from the
 * code and a reverse method back to it. The methods share no state, so they can be called in any
 * order. Parsers differ on unrecognized input: most fall back to a default value, while order
 * type, recurrence mode, compendium and the integer codes throw ArgumentException. Several codes
 * collapse onto one enum value, so a round trip returns the first code of that group rather than
 * the original input. The string color helper reuses the flag parser, so string and enum flags
 * display alike.
 */
using System;
using System.Drawing;


namespace GalraNo.Contract.Orders
{
  /// <summary>
  /// Convert the older Lab product enum to the enum used for the GalraNo implementation.
  /// </summary>
  public static class Convert
  {
    /// <summary>
    /// Converts the <see cref="string"/> type of status to it's corresponding <see cref="GalraNo.Contract.ClinicalChart.OrderStatus"/> completion.
    /// </summary>
    /// 
    /// <param name="orderStatus">A <see cref="string"/> type that represents order status.
    /// </param>
    /// 
    /// <returns>Returns the <see cref="GalraNo.Contract.ClinicalChart.OrderStatus"/> completion.</returns>
    public static GalraNo.Contract.ClinicalChart.OrderStatus ToOrderStatus(string orderStatus)
    {
      // Comparisons use string ==, so matching is exact and case-sensitive. "new" or " New" fall
      // through to Other, and a null input matches no branch and also ends at Other.
      if (orderStatus == "New")
        return GalraNo.Contract.ClinicalChart.OrderStatus.New;

      // Both spellings map to Canceled, but ToString(OrderStatus) writes back only "Cancelled", so
      // "Canceled" comes back as "Cancelled" after a round trip.
      if (orderStatus == "Cancelled" || orderStatus == "Canceled")
        return GalraNo.Contract.ClinicalChart.OrderStatus.Canceled;

      if (orderStatus == "Deleted")
        return GalraNo.Contract.ClinicalChart.OrderStatus.Deleted;

      // Three different inputs, including the spelling "Assiged" and "Results Received", collapse
      // to Complete. The reverse conversion emits "Assigned" for Complete.
      if (orderStatus == "Assigned" || orderStatus == "Assiged" || orderStatus == "Results Received")
        return GalraNo.Contract.ClinicalChart.OrderStatus.Complete;

      if (orderStatus == "Ordered")
        return GalraNo.Contract.ClinicalChart.OrderStatus.Ordered;

      // The hyphen is required: "Signed Off" or "SignedOff" match nothing here and end at Other.
      if (orderStatus == "Signed-Off")
        return GalraNo.Contract.ClinicalChart.OrderStatus.SignedOff;

      if (orderStatus == "Sent")
        return GalraNo.Contract.ClinicalChart.OrderStatus.Sent;

      // Each == compares whole strings, so "Sent Failed" never matches the "Sent" test above and
      // reaches this branch intact.
      if (orderStatus == "Sent Failed")
        return GalraNo.Contract.ClinicalChart.OrderStatus.SentFailed;

      // Any unmatched text lands here. "Other" itself has no branch above, so it also reaches
      // Other through this fallback, which lets Other round-trip.
      return GalraNo.Contract.ClinicalChart.OrderStatus.Other;
    }

    /// <summary>
    /// Convert from the new internal <see cref="GalraNo.Contract.ClinicalChart.OrderStatus"/> into the older <see cref="string"/> representation
    /// </summary>
    /// <param name="orderStatus">The order status to convert.</param>
    /// 
    /// <returns>Returns the equivalent status string.</returns>
    public static string ToString(GalraNo.Contract.ClinicalChart.OrderStatus orderStatus)
    {
      // Each enum value yields the first spelling its parser accepts. Values not listed, including
      // Other and any out-of-range cast, produce "Other", which ToOrderStatus turns back into
      // Other.
      if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.New)
        return "New";
      else if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.Canceled)
        return "Cancelled";
      else if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.Deleted)
        return "Deleted";
      else if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.Complete)
        return "Assigned";
      else if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.Ordered)
        return "Ordered";
      else if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.SignedOff)
        return "Signed-Off";
      else if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.Sent)
        return "Sent";
      else if (orderStatus == GalraNo.Contract.ClinicalChart.OrderStatus.SentFailed)
        return "Sent Failed";
      else
        return "Other";
    }

    /// <summary>
    /// Maps the single-letter order type code to OrderType. Unlike the priority and billing
    /// parsers, it has no default value and rejects unknown letters. Letters are case-sensitive, so
    /// 'l' throws, as does '\0'.
    /// </summary>
    public static GalraNo.Contract.ClinicalChart.OrderType ToOrderType (char orderType)
    {
      switch (orderType)
      {
        case 'L':
          return GalraNo.Contract.ClinicalChart.OrderType.Laboratory;
        case 'R':
          return GalraNo.Contract.ClinicalChart.OrderType.Referral;
        case 'F':
          return GalraNo.Contract.ClinicalChart.OrderType.Radiology;
        case 'S':
          return GalraNo.Contract.ClinicalChart.OrderType.Surgical;
        case 'P':
          return GalraNo.Contract.ClinicalChart.OrderType.Physician;
        case 'I':
          return GalraNo.Contract.ClinicalChart.OrderType.History;
        case 'O':
          return GalraNo.Contract.ClinicalChart.OrderType.Other;
        default:
          // The exception message embeds the offending character. For example, 'X' gives "Order
          // type 'X' is invalid."
          throw new ArgumentException(string.Format("Order type '{0}' is invalid.", orderType));
      }
    }

    /// <summary>
    /// This is the inverse of ToOrderType: each of the seven types maps to the same letter the
    /// parser accepts, so ToOrderType(ToChar(t)) equals t for every listed type. An enum value
    /// outside these seven, such as an integer cast, throws instead of being given a letter.
    /// </summary>
    public static char ToChar (GalraNo.Contract.ClinicalChart.OrderType orderType)
    {
      switch (orderType)
      {
        case GalraNo.Contract.ClinicalChart.OrderType.Laboratory:
          return 'L';
        case GalraNo.Contract.ClinicalChart.OrderType.Referral:
          return 'R';
        case GalraNo.Contract.ClinicalChart.OrderType.Radiology:
          return 'F';
        case GalraNo.Contract.ClinicalChart.OrderType.Surgical:
          return 'S';
        case GalraNo.Contract.ClinicalChart.OrderType.Physician:
          return 'P';
        case GalraNo.Contract.ClinicalChart.OrderType.History:
          return 'I';
        case GalraNo.Contract.ClinicalChart.OrderType.Other:
          return 'O';
        default:
          // For an undefined value, the message shows its number, because enum formatting has no
          // member name to print.
          throw new ArgumentException(string.Format("Order type '{0}' is invalid.", orderType));
      }
    }

    /// <summary>
    /// Convert an order control string representation to an OrderControl enum value.
    /// </summary>
    /// 
    /// <param name="orderControl">The order control letter value.</param>
    /// 
    /// <returns>The OrderControl enum value.</returns>    
    public static GalraNo.Contract.Orders.OrderControl ToOrderControl(string orderControl)
    {
      // Unknown, lowercase or null codes are not rejected. They fall through to the final return
      // and are treated as New.
      if (orderControl == "NW")
        return GalraNo.Contract.Orders.OrderControl.New;
      else if (orderControl == "CA")
        return GalraNo.Contract.Orders.OrderControl.Cancel;
      else if (orderControl == "RP")
        return GalraNo.Contract.Orders.OrderControl.Replace;
      else if (orderControl == "XO")
        return GalraNo.Contract.Orders.OrderControl.Change;
      else if (orderControl == "HD")
        return GalraNo.Contract.Orders.OrderControl.Hold;

      // Because of this default, callers cannot tell a missing or malformed code from an explicit
      // "NW". Check the raw string first if that difference matters.
      return GalraNo.Contract.Orders.OrderControl.New;
    }

    /// <summary>
    /// Convert an OrderControl enum value to a string value.
    /// </summary>
    /// 
    /// <param name="orderControl">An OrderControl enum value.</param>
    /// 
    /// <returns>The order control letter value.</returns>    
    public static string ToString(GalraNo.Contract.Orders.OrderControl orderControl)
    {
      // The two-letter codes mirror ToOrderControl exactly, so every listed value round-trips.
      if (orderControl == OrderControl.New)
        return "NW";
      else if (orderControl == OrderControl.Cancel)
        return "CA";
      else if (orderControl == OrderControl.Replace)
        return "RP";
      else if (orderControl == OrderControl.Change)
        return "XO";
      else if (orderControl == OrderControl.Hold)
        return "HD";

      // Unlisted enum values write "NW", which matches the New default on the parse side.
      return "NW";
    }

    /// <summary>
    /// Unrecognized priority letters, including lowercase ones, default to Routine instead of
    /// throwing. For example, 'X' gives Routine, and ToChar then writes 'R'.
    /// </summary>
    public static OrderPriority ToOrderPriority (char orderPriority)
    {
      switch (orderPriority)
      {
        case 'T':
          return OrderPriority.TimingCritical;
        case 'R':
          return OrderPriority.Routine;
        case 'A':
          return OrderPriority.ASAP;
        case 'S':
          return OrderPriority.STAT;
        case 'C':
          return OrderPriority.Callback;
        default:
          return OrderPriority.Routine;
      }
    }

    /// <summary>
    /// This is the inverse of ToOrderPriority. Undefined enum values produce 'R', the same letter
    /// as Routine, so parse and write agree on the fallback.
    /// </summary>
    public static char ToChar (OrderPriority orderPriority)

    {
      switch(orderPriority)
      {
        case OrderPriority.TimingCritical:
          return 'T';
        case OrderPriority.Routine:
          return 'R';
        case OrderPriority.ASAP:
          return 'A';
        case OrderPriority.STAT:
          return 'S';
        case OrderPriority.Callback:
          return 'C';
        default:
          return 'R';
      }
    }

    /// <summary>
    /// Unknown letters become ThirdParty, the same value as 'T', so after conversion a missing code
    /// cannot be told from an explicit third-party one.
    /// </summary>
    public static BillingType ToBillingType (char billingType)
    {
      switch (billingType)
      {
        case 'T':
          return BillingType.ThirdParty;
        case 'P':
          return BillingType.Patient;
        case 'C':
          return BillingType.Client;
        case 'O':
          return BillingType.Other;
        default:
          return BillingType.ThirdParty;
      }
    }

    /// <summary>
    /// This mirrors ToBillingType, with ThirdParty's 'T' as the fallback. Every listed value
    /// round-trips.
    /// </summary>
    public static char ToChar (BillingType billingType)
    {
      switch (billingType)
      {
        case BillingType.ThirdParty:
          return 'T';
        case BillingType.Patient:
          return 'P';
        case BillingType.Client:
          return 'C';
        case BillingType.Other:
          return 'O';
        default:
          return 'T';
      }
    }

    /// <summary>
    /// 'F' and the default both yield FreeText, so any letter other than an exact 'T' or 'P' is
    /// read as free text. For example, 't' gives FreeText.
    /// </summary>
    public static AnswerMode ToAnswerMode(char answerMode)
    {
      switch (answerMode)
      {
        case 'T':
          return AnswerMode.Template;
        case 'P':
          return AnswerMode.Picklist;
        case 'F':
          return AnswerMode.FreeText;
        default:
          return AnswerMode.FreeText;
      }
    }

    /// <summary>
    /// Undefined enum values write 'F', which ToAnswerMode reads back as FreeText.
    /// </summary>
    public static char ToChar(AnswerMode answerMode)
    {
      switch (answerMode)
      {
        case AnswerMode.Template:
          return 'T';
        case AnswerMode.Picklist:
          return 'P';
        case AnswerMode.FreeText:
          return 'F';
        default:
          return 'F';
      }
    }

    /// <summary>
    /// Converts the answer type supported through MicroHymn to <see cref="AOEQuestionDataType"/>.
    /// </summary>
    /// 
    /// <param name="dataType">The answer type defined in MicroHymn.
    /// Supported answer type: Number, Date, Time, DateTime, String, Boolean, Integer.</param>
    /// 
    /// <remarks>This method is used when mapping the supported answer types from API to strongly-typed question.</remarks>
    /// 
    /// <returns>
    /// Returns <see cref="AOEQuestionDataType"/>.
    /// </returns>
    public static AOEQuestionDataType ToAOEQuestionDataType(string dataType)
    {
      // Names are matched exactly and case-sensitively. "Date" and "Time" map to the DateOnly and
      // TimeOnly members. A null or unlisted name such as "number" falls to String.
      switch (dataType)
      {
        case "Number":
          return AOEQuestionDataType.Number;

        case "Date":
          return AOEQuestionDataType.DateOnly;

        case "Time":
          return AOEQuestionDataType.TimeOnly;

        case "DateTime":
          return AOEQuestionDataType.DateTime;

        case "String":
          return AOEQuestionDataType.String;

        case "Boolean":
          return AOEQuestionDataType.Boolean;

        case "Integer":
          return AOEQuestionDataType.Integer;

        default:
          // This default makes any unlisted name indistinguishable from "String" after conversion.
          return AOEQuestionDataType.String;
      }
    }

    /// <summary>
    /// This is the reverse mapping of <see cref="ToAOEQuestionDataType"/>.
    /// </summary>
    public static string ToString(AOEQuestionDataType dataType)
    {
      // Every listed value returns the exact name ToAOEQuestionDataType accepts, so these
      // round-trip. Undefined values become "String".
      switch (dataType)
      {
        case AOEQuestionDataType.Number:
          return "Number";

        case AOEQuestionDataType.DateOnly:
          return "Date";

        case AOEQuestionDataType.TimeOnly:
          return "Time";

        case AOEQuestionDataType.DateTime:
          return "DateTime";

        case AOEQuestionDataType.String:
          return "String";

        case AOEQuestionDataType.Boolean:
          return "Boolean";

        case AOEQuestionDataType.Integer:
          return "Integer";

        default:
          return "String";
      }
    }

    /// <summary>
    /// Recurrence letters are strict. Anything outside N, D, W, M, Q, Y and C, including lowercase
    /// letters, throws ArgumentException rather than defaulting to None.
    /// </summary>
    public static OrderRecurrenceMode ToRecurrenceMode(char recurrenceMode)
    {
      switch (recurrenceMode)
      {
        case 'N':
          return OrderRecurrenceMode.None;
        case 'D' :
          return OrderRecurrenceMode.Daily;
        case 'W' :
          return OrderRecurrenceMode.Weekly;
        case 'M':
          return OrderRecurrenceMode.Monthly;
        case 'Q':
          return OrderRecurrenceMode.Quarterly;
        case 'Y':
          return OrderRecurrenceMode.Yearly;
        case 'C':
          return OrderRecurrenceMode.Custom;
        default:
          throw new ArgumentException(string.Format("Order recurrence mode '{0}' is invalid.", recurrenceMode));
      }
    }

    /// <summary>
    /// This is the inverse of ToRecurrenceMode: each of the seven modes returns the letter that
    /// parses back to it, and any other enum value throws.
    /// </summary>
    public static char ToChar (OrderRecurrenceMode recurrenceMode)
    {
      switch(recurrenceMode)
      {
        case OrderRecurrenceMode.None:
          return 'N';
        case OrderRecurrenceMode.Daily :
          return 'D';
        case OrderRecurrenceMode.Weekly :
          return 'W';
        case OrderRecurrenceMode.Monthly :
          return 'M';
        case OrderRecurrenceMode.Quarterly :
          return 'Q';
        case OrderRecurrenceMode.Yearly :
          return 'Y';
        case OrderRecurrenceMode.Custom :
          return 'C';
        default:
          throw new ArgumentException(string.Format("Order recurrence mode '{0}' is invalid.", recurrenceMode));
      }
    }

    /// <summary>
    /// Several names share one value: "LabModule", "OrderModule" and "EMRLabModule" all become
    /// OrderModule, and "Interface", "Lab Result Import" and "Lab Order Import" all become
    /// Interface. Null or unlisted names return NotApplicable instead of throwing.
    /// </summary>
    public static GalraNo.Contract.ClinicalChart.Application ToApplication(string appName)
    {
      switch (appName)
      {
        case "LabAssign":
          return GalraNo.Contract.ClinicalChart.Application.LabAssign;
        case "HoldingTank":
          return GalraNo.Contract.ClinicalChart.Application.HoldingTank;
        case "LabModule":
          return GalraNo.Contract.ClinicalChart.Application.OrderModule;
        case "OrderModule":
          return GalraNo.Contract.ClinicalChart.Application.OrderModule;
        case "EMRLabModule":
          return GalraNo.Contract.ClinicalChart.Application.OrderModule;
        case "Interface":
          return GalraNo.Contract.ClinicalChart.Application.Interface;
        case "CHS":
          return GalraNo.Contract.ClinicalChart.Application.CHS;
        case "Template":
          return GalraNo.Contract.ClinicalChart.Application.Template;
        case "Other":
          return GalraNo.Contract.ClinicalChart.Application.Other;
        case "Lab Result Import":
          return GalraNo.Contract.ClinicalChart.Application.Interface;
        case "Lab Order Import":
          return GalraNo.Contract.ClinicalChart.Application.Interface;
        default:
          return GalraNo.Contract.ClinicalChart.Application.NotApplicable;
      }
    }

    /// <summary>
    /// NotApplicable is written as null, and ToApplication(null) returns NotApplicable, so that
    /// value round-trips. The merged names come back only as "OrderModule" or "Interface". Enum
    /// values outside the switch throw.
    /// </summary>
    public static string ToString(GalraNo.Contract.ClinicalChart.Application appName)
    {
      switch (appName)
      {
        case GalraNo.Contract.ClinicalChart.Application.LabAssign:
          return "LabAssign";
        case GalraNo.Contract.ClinicalChart.Application.HoldingTank:
          return "HoldingTank";
        case GalraNo.Contract.ClinicalChart.Application.OrderModule:
          return "OrderModule";
        case GalraNo.Contract.ClinicalChart.Application.Interface:
          return "Interface";
        case GalraNo.Contract.ClinicalChart.Application.CHS:
          return "CHS";
        case GalraNo.Contract.ClinicalChart.Application.Template:
          return "Template";
        case GalraNo.Contract.ClinicalChart.Application.Other:
          return "Other";
        case GalraNo.Contract.ClinicalChart.Application.NotApplicable:
          // Callers must allow for a null result here. Calling a string member on it would throw
          // NullReferenceException.
          return null;
        default:
          throw new ArgumentException(string.Format("Application '{0}' is invalid.", appName));
      }
    }

    public static CompendiumType ToCompendiumUsed(char compendium)
    {
      // 'N' stands for the GalraNo compendium and 'L' for the lab's own. Any other code throws.
      switch (compendium)
      {
        // The letters are case-sensitive, so 'l' and 'n' throw like any other letter.
        case 'L':
          return CompendiumType.Lab;
        case 'N':
          return CompendiumType.GalraNo;
        default:
          throw new ArgumentException(string.Format("Compendium '{0}' is invalid.", compendium));
      }
    }

    /// <summary>
    /// This is the inverse of ToCompendiumUsed: the two listed types round-trip, and anything else
    /// throws.
    /// </summary>
    public static char ToChar(CompendiumType compendium)
    {
      switch (compendium)
      {
        case CompendiumType.Lab:
          return 'L';
        case CompendiumType.GalraNo:
          return 'N';
        default:
          throw new ArgumentException(string.Format("Comendium used '{0}' is invalid.", compendium));
      }
    }

    /// <summary>
    /// Parses the long descriptive form of a specimen action. The text must match exactly,
    /// character for character, and anything else, including null or "", yields None. The char
    /// overload below reads the one-letter form of the same values.
    /// </summary>
    public static SpecimenAction ToSpecimenActionCode(string action)
    {
      switch (action)
      {
        case "New":
          return SpecimenAction.New;
        case "Lab to obtain specimen from patient":
          return SpecimenAction.Lab;
        case "Pending; order sent prior to delievery":
          return SpecimenAction.Pending;
        case "Schedule the tests specified":
          return SpecimenAction.Scheduled;
        case "Specimen obtained by service other than lab":
          return SpecimenAction.OtherService;
        case "Generated/reflex order":
          return SpecimenAction.Generated;
        case "Revised order":
          return SpecimenAction.Revised;
        case "Add ordered tests to the existing specimen":
          return SpecimenAction.Existing;
        default:
          return SpecimenAction.None;
      }
    }

    /// <summary>
    /// Produces the descriptive text that ToSpecimenActionCode(string) accepts, so each listed
    /// value round-trips. None is written as an empty string, which parses back to None through the
    /// default branch.
    /// </summary>
    public static string ToString(SpecimenAction action)
    {
      switch (action)
      {
        case SpecimenAction.New:
          return "New";
        case SpecimenAction.None:
          return "";
        case SpecimenAction.Lab:
          return "Lab to obtain specimen from patient";
        case SpecimenAction.Pending:
          return "Pending; order sent prior to delievery";
        case SpecimenAction.Scheduled:
          return "Schedule the tests specified";
        case SpecimenAction.OtherService:
          return "Specimen obtained by service other than lab";
        case SpecimenAction.Generated:
          return "Generated/reflex order";
        case SpecimenAction.Revised:
          return "Revised order";
        case SpecimenAction.Existing:
          return "Add ordered tests to the existing specimen";
        default:
          return "";
      }
    }

    /// <summary>
    /// One-letter form of the same actions: 'A' stands for Existing and 'N' for New. Any other
    /// char, including '\0' or lowercase letters, gives None.
    /// </summary>
    public static SpecimenAction ToSpecimenActionCode(char action)
    {
      switch (action)
      {
        case 'N':
          return SpecimenAction.New;
        case 'L':
          return SpecimenAction.Lab;
        case 'P':
          return SpecimenAction.Pending;
        case 'S':
          return SpecimenAction.Scheduled;
        case 'O':
          return SpecimenAction.OtherService;
        case 'G':
          return SpecimenAction.Generated;
        case 'R':
          return SpecimenAction.Revised;
        case 'A':
          return SpecimenAction.Existing;
        default:
          return SpecimenAction.None;
      }
    }

    /// <summary>
    /// None and unlisted values map to '\0', which the char parser reads back as None, so None
    /// stays None across a round trip. For example, Existing becomes 'A' and then Existing again.
    /// </summary>
    public static char ToChar(SpecimenAction action)
    {
      switch (action)
      {
        case SpecimenAction.New:
          return 'N';
        case SpecimenAction.None:
          return '\0';
        case SpecimenAction.Lab:
          return 'L';
        case SpecimenAction.Pending:
          return 'P';
        case SpecimenAction.Scheduled:
          return 'S';
        case SpecimenAction.OtherService:
          return 'O';
        case SpecimenAction.Generated:
          return 'G';
        case SpecimenAction.Revised:
          return 'R';
        case SpecimenAction.Existing:
          return 'A';
        default:
          return '\0';
      }
    }

    /// <summary>
    /// Matching uses string.Compare with ignoreCase true, so "h" and "H" both give AbnormalHigh. A
    /// null or empty flag means Normal, while a non-empty flag that matches nothing yields Unknown.
    /// </summary>
    public static GalraNo.Contract.ClinicalChart.AbnormalResultFlags ToAbnormalFlag(string flag)
    {
      // The empty check has to come first. Without it, null and "" would match none of the
      // comparisons and end at Unknown instead of Normal.
      if (!string.IsNullOrEmpty(flag))
      {
        // Each comparison is against the whole string, so "H " with a trailing space or "HIGH"
        // does not match and ends at Unknown.
        if (string.Compare(flag, "H", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.AbnormalHigh;
        }
        else if (string.Compare(flag, "HH", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.PanicHigh;
        }
        else if (string.Compare(flag, ">", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.HighDilution;
        }
        else if (string.Compare(flag, "L", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.AbnormalLow;
        }
        else if (string.Compare(flag, "LL", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.PanicLow;
        }
        else if (string.Compare(flag, "<", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.LowDilution;
        }
        else if (string.Compare(flag, "A", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Abnormal;
        }
        else if (string.Compare(flag, "AA", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.PanicAbnormal;
        }
        else if (string.Compare(flag, "U", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.UnexpectedAbnormal;
        }
        else if (string.Compare(flag, "D", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.SignificantAbnormalChange;
        }
        else if (string.Compare(flag, "B", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.BorderlineAbnormal;
        }
        else if (string.Compare(flag, "W", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.External;
        }
        else if (string.Compare(flag, "R", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Resistant;
        }
        else if (string.Compare(flag, "I", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Intermediate;
        }
        else if (string.Compare(flag, "S", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Sensitive;
        }
        else if (string.Compare(flag, "MS", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.MoreSensitive;
        }
        else if (string.Compare(flag, "VS", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.VerySensitive;
        }
        else if (string.Compare(flag, "N", true) == 0)
        {
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Normal;
        }
      }
      else
      {
        return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Normal;
      }

      // Reached only by a non-empty flag that matched none of the listed codes.
      return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Unknown;
    }

    /// <summary>
    /// Convert flag statuses to corresponding AbnormalResultFlag.
    /// </summary>
    /// 
    /// <param name="iFlagIndex">The flag index.</param>
    /// 
    /// <returns>Returns the flag as a AbnormalResultFlag.</returns>
    public static GalraNo.Contract.ClinicalChart.AbnormalResultFlags ToAbnormalFlag(int iFlagIndex)
    {
      // Out-of-range input, for example -1 or 6, is not rejected and returns PanicLow, the same
      // result as index 0.
      switch (iFlagIndex)
      {
        case 5:
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.PanicHigh;
        case 4:
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.AbnormalHigh;
        case 3:
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.AbnormalLow;
        case 2:
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.PanicAbnormal;
        case 1:
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.Normal;
        case 0:
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.PanicLow;
        default:
          return GalraNo.Contract.ClinicalChart.AbnormalResultFlags.PanicLow;
      }
    }

    /// <summary>
    /// Reduces a flag letter to the 0 to 5 index read by ToAbnormalFlag(int), folding many flags
    /// together. For example, "&gt;" gives 5, which ToAbnormalFlag(int) turns into PanicHigh, and
    /// "&lt;" gives 3, which is read back as AbnormalLow. "S", "MS" and "VS" all give 0, which
    /// reads back as PanicLow.
    /// </summary>
    public static int ToAbnormalFlagIndex(string flag)
    {
      // Null or empty means Normal here too, as index 1, consistent with ToAbnormalFlag(string).
      if (string.IsNullOrEmpty(flag))
        return 1;

      // Uses the same case-insensitive whole-string comparison as ToAbnormalFlag(string). The
      // order of the tests does not affect the result, because each one is an exact match.
      if (string.Compare(flag, "H", true) == 0)
        return 4;
      else if (string.Compare(flag, "HH", true) == 0)
        return 5;
      else if (string.Compare(flag, ">", true) == 0)
        return 5;
      else if (string.Compare(flag, "L", true) == 0)
        return 3;
      else if (string.Compare(flag, "LL", true) == 0)
        return 0;
      else if (string.Compare(flag, "<", true) == 0)
        return 3;
      else if (string.Compare(flag, "A", true) == 0)
        return 2;
      else if (string.Compare(flag, "AA", true) == 0)
        return 2;
      else if (string.Compare(flag, "U", true) == 0)
        return 2;
      else if (string.Compare(flag, "D", true) == 0)
        return 2;
      else if (string.Compare(flag, "B", true) == 0)
        return 2;
      else if (string.Compare(flag, "W", true) == 0)
        return 2;
      else if (string.Compare(flag, "R", true) == 0)
        return 2;
      else if (string.Compare(flag, "I", true) == 0)
        return 2;
      else if (string.Compare(flag, "S", true) == 0)
        return 0;
      else if (string.Compare(flag, "MS", true) == 0)
        return 0;
      else if (string.Compare(flag, "VS", true) == 0)
        return 0;
      else if (string.Compare(flag, "N", true) == 0)
        return 1;

      // Unrecognized flags give 0, which ToAbnormalFlag(int) reads as PanicLow, whereas
      // ToAbnormalFlag(string) returns Unknown for the same input.
      return 0;
    }

    /// <summary>
    /// Converts the known result flags to strings that the labs expect.
    /// </summary>
    /// 
    /// <param name="flag">The flag to convert.</param>
    /// 
    /// <returns>Returns a string.</returns>    
    public static string ToString(GalraNo.Contract.ClinicalChart.AbnormalResultFlags flag)
    {
      // Emits the uppercase code that ToAbnormalFlag(string) accepts, so each listed flag
      // round-trips.
      switch (flag)
      {
        case Contract.ClinicalChart.AbnormalResultFlags.AbnormalHigh:
          return "H";
        case Contract.ClinicalChart.AbnormalResultFlags.PanicHigh:
          return "HH";
        case Contract.ClinicalChart.AbnormalResultFlags.HighDilution:
          return ">";
        case Contract.ClinicalChart.AbnormalResultFlags.AbnormalLow:
          return "L";
        case Contract.ClinicalChart.AbnormalResultFlags.PanicLow:
          return "LL";
        case Contract.ClinicalChart.AbnormalResultFlags.LowDilution:
          return "<";
        case Contract.ClinicalChart.AbnormalResultFlags.Abnormal:
          return "A";
        case Contract.ClinicalChart.AbnormalResultFlags.PanicAbnormal:
          return "AA";
        case Contract.ClinicalChart.AbnormalResultFlags.UnexpectedAbnormal:
          return "U";
        case Contract.ClinicalChart.AbnormalResultFlags.SignificantAbnormalChange:
          return "D";
        case Contract.ClinicalChart.AbnormalResultFlags.BorderlineAbnormal:
          return "B";
        case Contract.ClinicalChart.AbnormalResultFlags.External:
          return "W";
        case Contract.ClinicalChart.AbnormalResultFlags.Resistant:
          return "R";
        case Contract.ClinicalChart.AbnormalResultFlags.Intermediate:
          return "I";
        case Contract.ClinicalChart.AbnormalResultFlags.Sensitive:
          return "S";
        case Contract.ClinicalChart.AbnormalResultFlags.MoreSensitive:
          return "MS";
        case Contract.ClinicalChart.AbnormalResultFlags.VerySensitive:
          return "VS";
        case Contract.ClinicalChart.AbnormalResultFlags.Normal:
          return "N";
        // Unknown and any unlisted value are written as "N", so after a round trip an Unknown flag
        // reads back as Normal.
        default:
          return "N";
      }
    }

    /// <summary>
    /// Converts the known result flags to their associate color when displaying.
    /// </summary>
    ///
    /// <param name="flag">The flag to convert.</param>
    ///
    /// <returns>Returns the color.</returns>
    public static Color ToColor(GalraNo.Contract.ClinicalChart.AbnormalResultFlags flag)
    {
      // The high flags are red, the low flags blue, and the other listed flags magenta. Normal,
      // HighDilution, LowDilution and Unknown are not listed and render black through the default.
      switch (flag)
      {
        case Contract.ClinicalChart.AbnormalResultFlags.Abnormal:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.PanicAbnormal:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.BorderlineAbnormal:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.External:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.SignificantAbnormalChange:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.UnexpectedAbnormal:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.Resistant:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.Intermediate:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.Sensitive:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.MoreSensitive:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.VerySensitive:
          return Color.Magenta;
        case Contract.ClinicalChart.AbnormalResultFlags.AbnormalHigh:
          return Color.Red;
        case Contract.ClinicalChart.AbnormalResultFlags.PanicHigh:
          return Color.Red;
        case Contract.ClinicalChart.AbnormalResultFlags.AbnormalLow:
          return Color.Blue;
        case Contract.ClinicalChart.AbnormalResultFlags.PanicLow:
          return Color.Blue;
        default:
          return Color.Black;
      }
    }

    /// <summary>
    /// Converts the flag string to its associated color when displaying.
    /// </summary>
    /// 
    /// <param name="abnormalFlag">The string eqivalent of the flag to convert.</param>
    /// 
    /// <returns>Returns the color associated with the flag.</returns>    
    public static Color ToColor(string abnormalFlag)
    {
      // Parsing through ToAbnormalFlag(string) makes this overload case-insensitive and treats
      // null or empty as Normal, which renders black.
      GalraNo.Contract.ClinicalChart.AbnormalResultFlags flag = ToAbnormalFlag(abnormalFlag);

      // For example, "hh" parses to PanicHigh and returns Color.Red, while "ZZ" parses to Unknown
      // and returns Color.Black.
      return ToColor(flag);
    }

    /// <summary>
    /// Convert to result status.
    /// </summary>
    /// 
    /// <param name="status">The status string to convert.</param>
    /// 
    /// <seealso cref="GalraNo.Contract.ClinicalChart.ResultStatus"/>
    public static GalraNo.Contract.ClinicalChart.ResultStatus ToResultStatus(string status)
    {
      // Each status accepts a short code and a descriptive text, both matched exactly and
      // case-sensitively. A few statuses accept extra codes: "A" or "M" for Partial, "I" or "S"
      // for Incomplete, and "P" or "R" for Preliminary. "Pending" has only the text form.
      if (status == "C" || status == "Correction to earlier transmission")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Correction;
      else if (status == "ER" || status == "Error, order not found")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Error;
      else if (status == "F" || status == "Final")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Final;
      else if (status == "O" || status == "Incomplete - Order Received, No Specimen")
        return GalraNo.Contract.ClinicalChart.ResultStatus.IncompleteNoSpecimen;
      else if (status == "SC" || status == "In process, scheduled")
        return GalraNo.Contract.ClinicalChart.ResultStatus.InProgressScheduled;
      else if (status == "IP" || status == "In process, unspecified")
        return GalraNo.Contract.ClinicalChart.ResultStatus.InProgressUnspecified;
      else if (status == "X" || status == "Cancelled by Lab")
        return GalraNo.Contract.ClinicalChart.ResultStatus.CancelledByLab;
      else if (status == "CA" || status == "Order was cancelled")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Cancelled;
      else if (status == "CM" || status == "Order is completed")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Complete;
      else if (status == "DC" || status == "Order was discontinued")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Discontinued;
      else if (status == "HD" || status == "Order is on hold")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Hold;
      else if (status == "RP" || status == "Order has been replaced")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Replaced;
      else if (status == "A" || status == "M" || status == "Partial")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Partial;
      else if (status == "I" || status == "S" || status == "Pending/Incomplete")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Incomplete;
      else if (status == "D" || status == "Cancelled by Practice")
        return GalraNo.Contract.ClinicalChart.ResultStatus.PracticeCancelled;
      else if (status == "P" || status == "R" || status == "Preliminary")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Preliminary;
      else if (status == "Pending")
        return GalraNo.Contract.ClinicalChart.ResultStatus.Pending;    

      // Null, lowercase or unlisted status strings all reach Unknown.
      return GalraNo.Contract.ClinicalChart.ResultStatus.Unknown;
    }

    /// <summary>
    /// Converts ResultStatus enum to string.
    /// </summary>
    /// 
    /// <param name="status">A ResultStatus enum.</param>
    /// <param name="userFriendly">Indicates that the result should be a user readable result.</param>
    /// 
    /// <returns>The string value of the enum.</returns>
    public static string ToString(GalraNo.Contract.ClinicalChart.ResultStatus status, bool userFriendly)
    {
      // The code branch writes only the first code of each status group, so "M" parsed to Partial
      // comes back as "A", and "R" comes back as "P". Pending has no entry in this branch and,
      // like Unknown, falls through to "Unknown".
      if (!userFriendly)
      {
        if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Correction))
          return "C";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Error))
          return "ER";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Final))
          return "F";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.IncompleteNoSpecimen))
          return "O";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.InProgressScheduled))
          return "SC";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.InProgressUnspecified))
          return "IP";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.CancelledByLab))
          return "X";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Cancelled))
          return "CA";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Complete))
          return "CM";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Discontinued))
          return "DC";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Hold))
          return "HD";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Replaced))
          return "RP";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Partial))
          return "A";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Incomplete))
          return "I";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.PracticeCancelled))
          return "D";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Preliminary))
          return "P";
      }
      else
      {
        // The descriptive branch returns exactly the text ToResultStatus accepts, so every listed
        // status, Pending included, round-trips through the user-friendly form.
        if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Correction))
          return "Correction to earlier transmission";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Error))
          return "Error, order not found";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Final))
          return "Final";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.IncompleteNoSpecimen))
          return "Incomplete - Order Received, No Specimen";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.InProgressScheduled))
          return "In process, scheduled";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.InProgressUnspecified))
          return "In process, unspecified";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.CancelledByLab))
          return "Cancelled by Lab";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Cancelled))
          return "Order was cancelled";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Complete))
          return "Order is completed";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Discontinued))
          return "Order was discontinued";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Hold))
          return "Order is on hold";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Replaced))
          return "Order has been replaced";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Partial))
          return "Partial";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Incomplete))
          return "Pending/Incomplete";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.PracticeCancelled))
          return "Cancelled by Practice";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Preliminary))
          return "Preliminary";
        else if (status.Equals(GalraNo.Contract.ClinicalChart.ResultStatus.Pending))
          return "Pending";
      }

      // This is the shared fallback for both branches. ToResultStatus("Unknown") matches nothing
      // and returns Unknown, so the fallback still reads back as Unknown.
      return "Unknown";
    }

    /// <summary>
    /// Maps each of the four ABNCode members to a fixed integer from 1 to 4 with no gaps. ToABNCode
    /// holds the same table in reverse, and both methods throw for anything outside it.
    /// </summary>
    public static int ToInt32(ABNCode code)
    {
      switch (code)
      {
        case ABNCode.BillToPayer:
          return 3;
        case ABNCode.MedicalNecessity:
          return 1;
        case ABNCode.NotSigned:
          return 4;
        case ABNCode.PatientToPay:
          return 2;
        default:
          throw new ArgumentException(string.Format("Advanced Beneficiary Notice code '{0}' is invalid.", code));
      }
    }

    /// <summary>
    /// Only 1 through 4 are accepted; 0, negative numbers or 5 throw ArgumentException rather than
    /// yielding a default code. For example, 3 gives BillToPayer, and ToInt32(BillToPayer) returns
    /// 3.
    /// </summary>
    public static ABNCode ToABNCode(int code)
    {
      switch (code)
      {
        case 3:
          return ABNCode.BillToPayer;
        case 1:
          return ABNCode.MedicalNecessity;
        case 4:
          return ABNCode.NotSigned;
        case 2:
          return ABNCode.PatientToPay;
        default:
          throw new ArgumentException(string.Format("Advanced Beneficiary Notice code '{0}' is invalid.", code));
      }
    }

    /// <summary>
    /// Matching is case-sensitive: 'm', 'f', 'U' and any other char become Unknown.
    /// </summary>
    public static Sex ToSex (char sex)
    {
      switch(sex)
      {
        case 'M':
          return Sex.Male;
        case 'F':
          return Sex.Female;
        default:
          return Sex.Unknown;
      }
    }

    /// <summary>
    /// Unknown and any unlisted value are written as 'U', which ToSex maps back to Unknown through
    /// its default.
    /// </summary>
    public static char ToChar (Sex sex)
    {
      switch (sex)
      {
        case Sex.Male:
          return 'M';
        case Sex.Female:
          return 'F';
        default:
          return 'U';
      }
    }
  }
}
