/*
 * Serves medication master operations for an in-process service. It looks up dosing ranges by
 * patient age group and checks a sig's daily dose against them. It also lists sigs, units, PRN
 * reasons, providers and locations, turns stored dosage orders into editable custom orders and
 * into sig text, and computes dispense quantity and course length. Most public methods open a
 * fresh IMedicationMasterDataAccess through CreateService inside a using block, so each data
 * access object lives only for that call; provider and location lists come from ListCache instead.
 * GetSigFromCustomDosageOrder validates first, then calculates dosage, then builds text, and
 * returns early when validation fails.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;

using GalraNo.Contract.MedicationMaster;
using GalraNo.Core.Logging;
using GalraNo.DataAccess.MedicationMaster;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;

using RenvoVo.Server;

#endregion

namespace GalraNo.Engine.MedicationMaster
{
  /// <summary>
  /// The class declares no instance fields, only the two constants below. Per-call state lives in
  /// locals and in the data access objects each method creates and disposes. The custom quantity
  /// calculation reads its rounding preference through the base class Session.
  /// </summary>
  [IxlaTra]
  [InProcServiceBehavior]
  public class MedicationMasterEngine : InProcServiceBase, IMedicationMasterEngine
  {
    #region Customization Setting values
    /// <summary>
    /// Round Quantity in SIG
    /// true -> round up everything other than integer
    /// false -> round to five decimal places
    /// </summary>
    private const string MED_ROUND_SIG_QTY = "MED_ROUND_SIG_QTY";
    #endregion

    /// <summary>
    /// Define constant for No Data
    /// </summary>
    private const double NO_DATA = 999999.999999;

    /// <summary>
    /// Get medication from search result
    /// </summary>
    /// <param name="msd">Medication ID</param>
    /// <returns>Returns MedicationMaster</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public GalraNo.Contract.MedicationMaster.MedicationMaster GetMedicationFromSearchResult(
      GalraNo.Contract.MedicationMaster.MedicationMasterSearchResult msd)
    {
      // Null is returned only when the data access call itself returns null; this method adds no
      // mapping or checks of its own.
      GalraNo.Contract.MedicationMaster.MedicationMaster medication = null;
      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        medication = service.GetMedicationFromSearchResult(msd);
      }

      return medication;
    }

    /// <summary>
    /// Get dosing information.
    /// </summary>
    /// <param name="criteria">Criteria which defines the specific dosing information to retrieve.</param>
    /// <returns>If dosing information is found XML string will be returned with following structure 
    /// otherwise empty string will be returned.
    /// <DosingInformation>
    /// <MinQuantity>1</MinQuantity>  - Decimal
    /// <MaxQuantity>2</MaxQuantity>  - Decimal
    /// <DoseUnits>Tablet</DoseUnits> - String
    /// </DosingInformation> </returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public string GetDosingInformation(DosingCriteria criteria)
    {
      // An empty string is returned when no row applies or the lookup yields null. Each matching
      // row below overwrites result, so with several matches the last one in the order the data
      // access returns decides the text.
      string result = string.Empty;
      // The age group is chosen once: below PediatricAgeInYears uses the pediatric table, at or
      // above GeriatricAgeInYears the geriatric table, and anything between uses the general
      // table. The pediatric test runs first, so if the two thresholds overlapped the patient
      // would still be treated as pediatric.
      if (criteria.PatientAgeInYears < criteria.PediatricAgeInYears)
      {
        IEnumerable<PediatricDosingInformation> pediatricDosingInfo = null;
        using (var service = this.CreateService<IMedicationMasterDataAccess>())
        {
          pediatricDosingInfo = service.GetPediatricDosingInformation(criteria.GcnSeqNo);
          if (pediatricDosingInfo != null)
          {
            foreach (PediatricDosingInformation item in pediatricDosingInfo)
            {
              // A pediatric row applies when the age in days falls in the half-open range (MinAge,
              // MaxAge], or when both bounds are 0, which marks a row for every age. Example: a
              // 30-day-old patient skips a row from 0 to 28 because 30 > 28, but matches a row
              // from 28 to 365.
              if ((item.MinAge >= 0 && item.MaxAge > 0 &&
                  (criteria.PatientAgeInDays > item.MinAge && criteria.PatientAgeInDays <= item.MaxAge)) ||
                  (item.MinAge == 0 && item.MaxAge == 0))
              {
                // Weight is passed in kilograms. CalculatePediatricDosing scales per-kilogram rows
                // by it, caps the result by the Nte amount and returns text that is already
                // formatted.
                result = CalculatePediatricDosing(criteria.PatientWeightInKg, item);
              }
            }
          }
        }
      }
      else if (criteria.PatientAgeInYears >= criteria.GeriatricAgeInYears)
      {
        IEnumerable<GeriatricDosingInformation> geriatricDosingInfo = null;
        using (var service = this.CreateService<IMedicationMasterDataAccess>())
        {
          geriatricDosingInfo = service.GetGeriatricDosingInformation(criteria.GcnSeqNo);
          if (geriatricDosingInfo != null)
          {
            foreach (GeriatricDosingInformation item in geriatricDosingInfo)
            {
              // A row whose minimum and maximum both equal NO_DATA is reported with the
              // not-available message instead of a range.
              if (item.MinQuantity == NO_DATA && item.MaxQuantity == NO_DATA)
              {
                result = Resources.DOSAGE_NOT_AVAILABLE;
              }
              else
              {
                // The quantities go through ToString and then BuildDosageInfo, which parses them
                // back and rounds them to two decimal places. Null DoseUnits become empty so the
                // formatted text has no missing segment.
                result = this.BuildDosageInfo(item.MinQuantity.ToString(), item.MaxQuantity.ToString(), item.DoseUnits == null ? string.Empty : item.DoseUnits);
              }
            }
          }
        }
      }
      else
      {
        IEnumerable<DosingInformation> dosingInfo = null;
        using (var service = this.CreateService<IMedicationMasterDataAccess>())
        {
          dosingInfo = service.GetDosingInformation(criteria.GcnSeqNo);
          if (dosingInfo != null)
          {
            foreach (DosingInformation item in dosingInfo)
            {
              // Same rule as the geriatric branch: when both bounds are NO_DATA, the not-available
              // text replaces the formatted range.
              if (item.MinQuantity == NO_DATA && item.MaxQuantity == NO_DATA)
              {
                result = Resources.DOSAGE_NOT_AVAILABLE;
              }
              else
              {
                result = this.BuildDosageInfo(item.MinQuantity.ToString(), item.MaxQuantity.ToString(), item.DoseUnits == null ? string.Empty : item.DoseUnits);
              }
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Validate the dosing information.
    /// </summary>
    /// <param name="providerId">Identity of the provider.</param>
    /// <param name="criteria">Criteria which defines the specific dosing information to retrieve.</param>
    /// <param name="customSig">Custom sig type for validation.</param>
    /// <returns>Validation result string, if the dosage found to be more than or equal than the recommended dosage than null will be returned.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public string ValidateDosing(Guid providerId, DosingCriteria criteria, CustomDosageOrder customSig)
    {
      // Null means no warning. A string is returned only when a matching row's maximum is
      // negative, is zero (pediatric and geriatric rows only), or is below the computed daily
      // dose.
      string result = null;
      double interval = 0;
      double frequency = 0;
      string dosageUnit = string.Empty;
      double dosage = 0;
      string intervalUnit = string.Empty;

      // The sig source is picked in order, and a selected sig id wins over a custom dosage order.
      // When neither is given, every value stays at zero and the unit stays empty, so
      // GetTimesPerDay returns 1 and the daily dose is 0. In that case only negative or zero
      // maximums can produce a message.
      if (criteria.CustomSigId != default(Guid))
      {
        // SHORT SIG (PROVIDER, NON-DEFAULT OR CUSTOM)
        Sig selectedSig = this.GetSigById(providerId, criteria);
        // GetSigById rebuilds the full sig list for the provider and picks the sig whose key and
        // custom id both match. If none matches, all values keep their zero defaults.
        if (selectedSig != null)
        {
          intervalUnit = selectedSig.IntervalUnit;
          interval = selectedSig.Interval;
          frequency = selectedSig.Frequency;
          dosage = selectedSig.Dosage;
          dosageUnit = selectedSig.DosageUnit;
        }
      }
      else if (customSig != null)
      {
        // CUSTOM DOSAGE ORDER (VERIFY TAB)
        intervalUnit = customSig.IntervalUnit.ToString().ToLower();
        // A custom order stores one text field for both modes: under Frequency it is the count per
        // unit, otherwise it is the spacing between doses. Only the matching variable is filled
        // and the other stays 0, which steers GetTimesPerDay to the right formula.
        if (customSig.IntervalType == Interval.Frequency)
        {
          if (customSig.Interval.Trim().Length > 0)
          {
            int p = 0, q = 0, val = 0;
            // The text is read into p and q as low and high ends. The high end is used when it is
            // positive, otherwise the low end, so a range is checked at its upper value.
            MedicationMasterDataAccess.ParseHighLowValues(customSig.Interval.Trim(), ref p, ref q);
            val = q > 0 ? q : p;
            try
            {
              frequency = Convert.ToDouble(val);
            }
            catch
            {
            }
          }
        }
        else
        {
          if (customSig.Interval.Trim().Length > 0)
          {
            int p = 0, q = 0, val = 0;
            MedicationMasterDataAccess.ParseHighLowValues(customSig.Interval.Trim(), ref p, ref q);
            val = q > 0 ? q : p;
            try
            {
              interval = Convert.ToDouble(val);
            }
            catch
            {
            }
          }
        }

        // The dosage and its unit are taken as entered. DosageUnit is only echoed in the warning
        // text and is never converted.
        dosage = customSig.Dosage;
        dosageUnit = customSig.DosageUnit;
      }

      // The daily amount is the single dose times the doses per day. Example: dosage 500 with
      // interval 8 and unit hour gives 24 / 8 = 3 doses, so 1500 is compared against each row's
      // MaxQuantity.
      double recommendedDosage = dosage * GetTimesPerDay(intervalUnit, interval, frequency);

      if (criteria.PatientAgeInYears < criteria.PediatricAgeInYears)
      {
        IEnumerable<PediatricDosingInformation> pediatricDosingInfo = null;
        using (var service = this.CreateService<IMedicationMasterDataAccess>())
        {
          pediatricDosingInfo = service.GetPediatricDosingInformation(criteria.GcnSeqNo);
          // Pediatric rows are filtered by the same age-in-days rule as GetDosingInformation. As
          // there, each matching row overwrites result, so the last applicable row sets the final
          // message.
          foreach (PediatricDosingInformation item in pediatricDosingInfo)
          {
            if ((item.MinAge >= 0 && item.MaxAge > 0 &&
               (criteria.PatientAgeInDays > item.MinAge && criteria.PatientAgeInDays <= item.MaxAge)) ||
               (item.MinAge == 0 && item.MaxAge == 0))
            {
              // A negative maximum and a zero maximum each give a fixed message without comparing
              // the dose. A positive maximum warns only when it is strictly below the computed
              // daily dose, so equal amounts pass.
              if (item.MaxQuantity < 0)
              {
                result = Resources.DOSAGE_FDB_WARNING;
              }
              else if (item.MaxQuantity == 0)
              {
                result = Resources.DOSAGE_AGE_WARNING;
              }
              else if (item.MaxQuantity < recommendedDosage)
              {
                // The warning text gets the computed daily dose with the sig's unit and the row
                // maximum with the row's unit. The two units are shown side by side and are not
                // converted to each other.
                result = string.Format(Resources.DOSAGE_WARNING, recommendedDosage, dosageUnit, item.MaxQuantity, item.DoseUnits == null ? string.Empty : item.DoseUnits);
              }
            }
          }
        }
      }
      else if (criteria.PatientAgeInYears >= criteria.GeriatricAgeInYears)
      {
        IEnumerable<GeriatricDosingInformation> geriatricDosingInfo = null;
        using (var service = this.CreateService<IMedicationMasterDataAccess>())
        {
          geriatricDosingInfo = service.GetGeriatricDosingInformation(criteria.GcnSeqNo);
          // Geriatric rows have no age filter, so every returned row is checked and the last one
          // that triggers a message decides the result.
          foreach (GeriatricDosingInformation item in geriatricDosingInfo)
          {
            if (item.MaxQuantity < 0)
            {
              result = Resources.DOSAGE_FDB_WARNING;
            }
            else if (item.MaxQuantity == 0)
            {
              result = Resources.DOSAGE_AGE_WARNING;
            }
            else if (item.MaxQuantity < recommendedDosage)
            {
              result = string.Format(Resources.DOSAGE_WARNING, recommendedDosage, dosageUnit, item.MaxQuantity, item.DoseUnits == null ? string.Empty : item.DoseUnits);
            }
          }
        }
      }
      else
      {
        IEnumerable<DosingInformation> dosingInfo = null;
        using (var service = this.CreateService<IMedicationMasterDataAccess>())
        {
          dosingInfo = service.GetDosingInformation(criteria.GcnSeqNo);
          foreach (DosingInformation item in dosingInfo)
          {
            // The general branch has no separate zero-maximum message. A row maximum of 0 falls to
            // the comparison and warns whenever the computed daily dose is above 0.
            if (item.MaxQuantity < 0)
            {
              result = Resources.DOSAGE_FDB_WARNING;
            }
            else if (item.MaxQuantity < recommendedDosage)
            {
              result = string.Format(Resources.DOSAGE_WARNING, recommendedDosage, dosageUnit, item.MaxQuantity, item.DoseUnits == null ? string.Empty : item.DoseUnits);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Get simplified list of sig.
    /// </summary>
    /// <param name="medId">Identity of the medication.</param>
    /// <param name="providerId">Identity of the provider.</param>
    /// <returns>Returns IEnumerable of sig.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<Sig> GetSimpleSigList(int medId, Guid providerId)
    {
      // Builds one light sig per basic default order, with only category, description and key.
      // Interval, frequency and dosage are not copied, unlike GetFullSigList.
      List<Sig> list = new List<Sig>();
      IEnumerable<DosageOrder> dosageOrders = null;
      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        dosageOrders = service.GetBasicDefaultOrderList(medId, providerId);

        foreach (DosageOrder item in dosageOrders)
        {
          Sig sig = new Sig();
          sig.SigCategory = item.SigCategory;
          sig.SigDescription = item.SigDescription;
          sig.SigKey = item.PoeOstrId;
          list.Add(sig);
        }
      }

      return list;
    }

    /// <summary>
    /// Get detailed list of sig.
    /// </summary>
    /// <param name="gcnSeqNo">Identity of the medication.</param>
    /// <param name="providerId">Identity of the provider.</param>
    /// <param name="currentProviderId">Identity of provider performing this transaction.</param>
    /// <returns>Returns collection of sig.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<Sig> GetFullSigList(int gcnSeqNo, Guid providerId, Guid currentProviderId)
    {
      // Collects every order that can apply to the medication: the default order, the non-default
      // orders, the provider's most used orders, the current user's custom orders and, when the
      // provider differs, the given provider's custom orders. Each order is then turned into a
      // Sig.
      List<Sig> list = new List<Sig>();
      List<DosageOrder> dosageOrders = new List<DosageOrder>();
      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        DosageOrder defaultOrder = service.GetDefaultOrder(gcnSeqNo);
        IEnumerable<DosageOrder> nonDefaultOrders = service.GetNonDefaultOrders(gcnSeqNo);
        IEnumerable<DosageOrder> currentUserCustomerOrders = null;
        IEnumerable<DosageOrder> providerCustomerOrders = null;

        // Custom orders are always fetched for the user running the request. The second fetch only
        // happens when the target provider differs, so the same list is not requested twice.
        currentUserCustomerOrders = service.GetCustomOrdersForProvider(gcnSeqNo, currentProviderId);
        if (currentProviderId != providerId)
        {
          providerCustomerOrders = service.GetCustomOrdersForProvider(gcnSeqNo, providerId);
        }

        IEnumerable<DosageOrder> mostUsedOrders = service.GetMostUsedOrders(gcnSeqNo, providerId);

        // The default order goes first so it heads the list. Union keeps first occurrences in
        // order and uses DosageOrder's default equality comparer, so later sources only add orders
        // not already present.
        if (defaultOrder != null)
        {
          dosageOrders.Add(defaultOrder);
        }

        if (nonDefaultOrders != null)
        {
          dosageOrders = dosageOrders.Union(nonDefaultOrders).ToList();
        }

        if (mostUsedOrders != null)
        {
          dosageOrders = dosageOrders.Union(mostUsedOrders).ToList();
        }

        if (currentUserCustomerOrders != null)
        {
          dosageOrders = dosageOrders.Union(currentUserCustomerOrders).ToList();
        }

        if (providerCustomerOrders != null)
        {
          dosageOrders = dosageOrders.Union(providerCustomerOrders).ToList();
        }
      }

      // Each order becomes a Sig whose text comes from GetSigTextFromDosageOrder, which uses the
      // stored description when there is one and otherwise assembles the text. Only the low ends
      // of interval, frequency and dosage are copied. UniqueId becomes CustomSigId, which
      // GetSigById later matches together with SigKey.
      foreach (DosageOrder order in dosageOrders)
      {
        Sig sig = new Sig()
        {
          SigCategory = order.SigCategory,
          SigDescription = this.GetSigTextFromDosageOrder(order),
          SigKey = order.PoeOstrId,
          Interval = order.IntervalLow,
          IntervalUnit = order.IntervalUnitLow,
          Frequency = order.FrequencyLow,
          CustomSigId = order.UniqueId,
          Dosage = order.DosageLow,
          DosageUnit = order.DosageUnitLow,
          poeostrid = order.PoeOstrId
        };

        list.Add(sig);
      }

      return list;
    }

    /// <summary>
    /// Get PRN reason list.
    /// </summary>
    /// <returns>List of strings containing all PRN reasons related to PRN field.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<string> GetPrnReasonList()
    {
      // The list always starts with an empty entry, placed before whatever reasons the data access
      // returns.
      List<string> list = new List<string>();
      list.Add(string.Empty);

      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        list.AddRange(service.GetPRNReasons());
      }

      return list;
    }

    /// <summary>
    /// Get provider list.
    /// </summary>
    /// <returns>Returns collection of ProviderInformation.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<ProviderInformation> GetProviderList()
    {
      List<ProviderInformation> list = new List<ProviderInformation>();
      // Providers come from the shared list cache, not from the data access layer. A null cache
      // list gives an empty result rather than an error.
      IEnumerable<Provider> providers = ListCache.Lists.Providers;
      if (providers != null)
      {
        foreach (Provider provider in providers)
        {
          ProviderInformation prv = new ProviderInformation();
          // The name is built as last name, a comma and a space, first name, then the optional
          // middle name and degree, each after a single space. When the last name is empty no
          // comma is added, so the text starts directly with the first name.
          StringBuilder sb = new StringBuilder();

          // last name
          sb.Append(provider.LastName);
          if (!string.IsNullOrEmpty(provider.LastName))
          {
            sb.Append(", ");
          }

          // first name
          sb.Append(provider.FirstName);

          // middle name
          if (!string.IsNullOrEmpty(provider.MiddleName))
          {
            sb.Append(" ");
            sb.Append(provider.MiddleName);
          }

          // degree
          if (!string.IsNullOrEmpty(provider.Degree))
          {
            sb.Append(" ");
            sb.Append(provider.Degree);
          }

          prv.ProviderId = provider.ProviderId;
          prv.ProviderName = sb.ToString();
          list.Add(prv);
        }
      }

      return list;
    }

    /// <summary>
    /// Get location list.
    /// </summary>
    /// <returns>Returns collection of LocationInformation.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<LocationInformation> GetLocationList()
    {
      IEnumerable<LocationInformation> list = null;

      // Select is lazy. The projection over the cached locations runs each time the caller
      // enumerates the result, not when this method returns.
      list = ListCache.Lists.Locations.Select(lc => new LocationInformation { LocationId = lc.LocationId, LocationName = lc.LocationName });

      return list;
    }

    /// <summary>
    /// Get sig unit list.
    /// </summary>
    /// <returns>Returns collection of units.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<SigUnit> GetSigUnitList()
    {
      // Returns the data access result unchanged. GetCustomDosageOrderForId reads the same list to
      // match quantity unit names.
      IEnumerable<SigUnit> units = null;
      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        units = service.GetAllSigUnits();
      }

      return units;
    }

    /// <summary>
    /// Get custom sig unit list.
    /// </summary>
    /// <returns>Returns collection of custom units.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<SigUnit> GetCustomSigUnitList()
    {
      // The same pass-through as GetSigUnitList, but for the custom unit list.
      IEnumerable<SigUnit> units = null;
      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        units = service.GetAllCustomSigUnits();
      }

      return units;
    }

    /// <summary>
    /// Gets a medication's DEA ID from GCN
    /// </summary>
    /// <param name="medId">The medication ID</param>
    /// <param name="gcnSeqNo">The GCN sequence number</param>
    /// <returns>The DEA id</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public string GetDeaId(int medId, int gcnSeqNo)
    {
      // Returning from inside the using block still disposes the service before the caller
      // receives the value.
      using (var service = this.CreateService<IMedicationMasterDataAccess>() )
      {
        return service.GetDeaId(medId, gcnSeqNo);
      }
    }

    /// <summary>
    /// Calculate database quantity and duration from given dosage order.
    /// </summary>
    /// <param name="poeostrid">Identity of dosage order.</param>
    /// <returns>Returns dosing quantity and duration.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public DosingQuantityAndDuration CalculateDosingQuantityAndDurationFromDosageOrder(int poeostrid)
    {
      // The result starts as not calculated, with zero quantity and duration. Every early return
      // below logs the reason with the order id and hands back this unchanged object.
      DosingQuantityAndDuration result = new DosingQuantityAndDuration
      {
        IsCalculated = false,
        Duration = 0,
        Quantity = 0
      };

      // After the lookup, doseForm holds the larger amount per dose, dur the course length in
      // days, freq and intv each hold the high value when it is positive and the low value
      // otherwise, and intervalUnitConvert holds how many interval units fit in one day.
      decimal doseForm = 0; // quantity
      decimal dur = 0; // duration
      decimal freq = 0; // intervals per day
      decimal intv = 0;
      decimal intvDur = 0; // dose for the whole course
      decimal intervalUnitConvert = 0;
      int dispQty = 0; // dispense quantity
      int dur2 = 0; // duration
      DosageOrder dosageOrder;

      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        dosageOrder = service.GetDosageOrderFromPoeostrid(poeostrid);
        if (dosageOrder == null)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "no dosage order", poeostrid));
          return result;
        }

        // get low and high dose form amount
        try
        {
          // The amounts are stored as text. Convert.ToDecimal throws on text it cannot read, and
          // the catch turns that into a logged, uncalculated result. The larger of low and high is
          // used, so a range of 1 to 2 per dose plans for 2.
          decimal lowDosageFormAmount = Convert.ToDecimal(dosageOrder.DosageFormAmountLow);
          decimal highDosageFormAmount = Convert.ToDecimal(dosageOrder.DosageFormAmountHigh);

          doseForm = highDosageFormAmount > lowDosageFormAmount ? highDosageFormAmount : lowDosageFormAmount;
        }
        catch (Exception e)
        {
          Logger.Error(e.Message);
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "dosage form amount conversion error", poeostrid));
          return result;
        }

        // get duration
        decimal duration = 0;

        // get low and high duration
        try
        {
          // The course length also takes the larger of low and high. A conversion failure ends the
          // calculation the same way.
          decimal lowDuration = Convert.ToDecimal(dosageOrder.DurationLow);
          decimal highDuration = Convert.ToDecimal(dosageOrder.DurationHigh);

          decimal durationToUse = highDuration > lowDuration ? highDuration : lowDuration;

          duration = Convert.ToDecimal(durationToUse);
        }
        catch (Exception e)
        {
          Logger.Error(e.Message);
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "duration conversion error", poeostrid));
          return result;
        }

        // get duration unit
        string durationUnit = dosageOrder.DurationUnitHigh.Length > 0
          ? dosageOrder.DurationUnitHigh.ToLower()
          : dosageOrder.DurationUnitLow.ToLower();
        // The high-side unit wins when it has text. If both units are empty, the calculation stops
        // because the course cannot be turned into days.
        if (durationUnit.Length == 0)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "duration unit missing", poeostrid));
          return result;
        }

        // Duration units are turned into days by substring match, so plurals such as hours also
        // match. The factors are minute 1/1440, hour 1/24, week 7, month 30 and year 365; any
        // other text, including day, counts as 1. Example: 2 weeks becomes 14 days.
        decimal durationUnitConvert = 1.0M;
        if (durationUnit.Contains("minute"))
        {
          durationUnitConvert = 0.0006944444444444444444444444M;
        }
        else if (durationUnit.Contains("hour"))
        {
          durationUnitConvert = 0.0416666666666666666666666667M;
        }
        else if (durationUnit.Contains("week"))
        {
          durationUnitConvert = 7.0M;
        }
        else if (durationUnit.Contains("month"))
        {
          durationUnitConvert = 30.0M;
        }
        else if (durationUnit.Contains("year"))
        {
          durationUnitConvert = 365.0M;
        }
        else
        {
          durationUnitConvert = 1.0M;
        }

        dur = duration * durationUnitConvert;
        // A zero course length leaves nothing to dispense, so the calculation stops here with the
        // uncalculated result.
        if (dur == 0)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "duration missing", poeostrid));
          return result;
        }

        // get frequency
        try
        {
          // These are doubles. Convert.ToDecimal throws OverflowException for values outside
          // decimal's range, and the catch reports that as a conversion error.
          double lowFrequency = dosageOrder.FrequencyHigh > 0 ? dosageOrder.FrequencyHigh : dosageOrder.FrequencyLow;

          freq = Convert.ToDecimal(lowFrequency);
        }
        catch (Exception e)
        {
          Logger.Error(e.Message);
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "frequency conversion error", poeostrid));
          return result;
        }

        // get interval
        try
        {
          double lowInterval = dosageOrder.IntervalHigh > 0 ? dosageOrder.IntervalHigh : dosageOrder.IntervalLow;

          intv = Convert.ToDecimal(lowInterval);
        }
        catch (Exception e)
        {
          Logger.Error(e.Message);
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "interval conversion error", poeostrid));
          return result;
        }

        // get interval unit
        string intervalUnit = dosageOrder.IntervalUnitHigh.Length > 0
          ? dosageOrder.IntervalUnitHigh.ToLower()
          : dosageOrder.IntervalUnitLow.ToLower();
        if (intervalUnit.Length == 0)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "interval unit missing", poeostrid));
          return result;
        }

        // Interval units become the count of that unit in one day, the inverse of the duration
        // factors: minute 1440, hour 24, week 1/7, month 1/30, year 1/365, and anything else 1.
        intervalUnitConvert = 1.0M;
        if (intervalUnit.Contains("minute"))
        {
          intervalUnitConvert = 1440.0M;
        }
        else if (intervalUnit.Contains("hour"))
        {
          intervalUnitConvert = 24.0M;
        }
        else if (intervalUnit.Contains("week"))
        {
          intervalUnitConvert = 0.1428571428571428571428571429M;
        }
        else if (intervalUnit.Contains("month"))
        {
          intervalUnitConvert = 0.0333333333333333333333333333M;
        }
        else if (intervalUnit.Contains("year"))
        {
          intervalUnitConvert = 0.0027397260273972602739726027M;
        }
        else
        {
          intervalUnitConvert = 1.0M;
        }
      }

      // The order is treated as interval-based when the interval exceeds the frequency. Interval
      // example: 1 unit every 8 hours for 10 days gives 1 × 10 × 24 / 8 = 30. Frequency example: 2
      // units 3 times per day for 7 days, with interval 1, gives 2 × 7 × 1 × 3 = 42.
      if (intv > freq)
      {
        intvDur = doseForm * (dur * intervalUnitConvert / intv);
      }
      else
      {
        intvDur = doseForm * dur * intervalUnitConvert * freq;
      }

      if (intvDur > 0)
      {
        // The total is rounded up to a whole count: truncate it, then add 1 when a remainder is
        // left or the truncated value is 0. Checking for zero first skips the modulo, which would
        // throw DivideByZeroException for decimals. Example: 22.5 becomes 23, 0.4 becomes 1, and
        // 30 stays 30.
        dispQty = (int)intvDur;
        if (dispQty == 0 || (intvDur % dispQty) > 0)
        {
          dispQty += 1;
        }
      }

      if (dur > 0)
      {
        // The course length in days is rounded up the same way, so 0.25 days (6 hours) reports a
        // duration of 1 and 10.5 days reports 11.
        dur2 = (int)dur;
        if (dur2 == 0 || (dur % dur2) > 0)
        {
          dur2 += 1;
        }
      }

      // IsCalculated is set only after all inputs were read. A zero total still counts as
      // calculated, with quantity 0.
      result.IsCalculated = true;
      result.Quantity = (decimal)dispQty;
      result.Duration = dur2;
      return result;
    }

    /// <summary>
    /// Calculate database quantity and duration from given custom dosage order.
    /// </summary>
    /// <param name="customDosageOrder">The custom dosage order to use.</param>
    /// <returns>Returns dosing quanity and duration.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public DosingQuantityAndDuration CalculateDosingQuantityAndDurationFromCustomDosageOrder(CustomDosageOrder customDosageOrder)
    {
      // Has the same shape as the stored-order calculation, but reads the free-text fields of a
      // custom order. It rounds the quantity by a user preference instead of always rounding up.
      DosingQuantityAndDuration result = new DosingQuantityAndDuration
      {
        IsCalculated = false,
        Duration = 0,
        Quantity = 0
      };

      decimal doseForm = 0; // quantity
      decimal dur = 0; // duration
      decimal freq = 0; // intervals per day
      decimal intv = 0; // interval
      decimal intvDur = 0; // dose for the whole course
      decimal dispQty = 0; // dispense quantity
      decimal dur2 = 0; // duration

      if (customDosageOrder == null)
      {
        Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "no dosage order", string.Empty));
        return result;
      }

      try
      {
        // The quantity text must be present and must read as a non-zero range. The larger of its
        // low and high ends becomes the amount per dose, so a range plans for its upper end. Any
        // exception from parsing or conversion is caught below and logged as a quantity conversion
        // error.
        if (customDosageOrder.Quantity.Trim().Length == 0)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "quantity missing", string.Empty));
          return result;
        }
        else
        {
          double p = 0, q = 0;
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Quantity.Trim(), ref p, ref q);
          decimal low = Convert.ToDecimal(p);
          decimal high = Convert.ToDecimal(q);

          doseForm = high > low ? high : low;
          if (doseForm == 0)
          {
            Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "quantity is zero", string.Empty));
            return result;
          }
        }
      }
      catch (Exception e)
      {
        Logger.Error(e.Message);
        Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "quantity conversion error", string.Empty));
        return result;
      }

      // get duration
      decimal duration = 0;
      try
      {
        // Duration follows the same rules as quantity: it is required, the larger end of the range
        // is used, it must be non-zero, and exceptions become a logged duration conversion error.
        if (customDosageOrder.Duration.Trim().Length == 0)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "duration missing", string.Empty));
          return result;
        }
        else
        {
          double p = 0, q = 0;
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Duration.Trim(), ref p, ref q);
          decimal low = Convert.ToDecimal(p);
          decimal high = Convert.ToDecimal(q);

          decimal durationToUse = high > low ? high : low;

          duration = Convert.ToDecimal(durationToUse);
          if (duration == 0)
          {
            Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "duration is zero", string.Empty));
            return result;
          }
        }
      }
      catch (Exception e)
      {
        Logger.Error(e.Message);
        Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "duration conversion error", string.Empty));
        return result;
      }

      // The unit's enum name is lowercased and matched by substring, using the same day factors as
      // the stored-order calculation. Names that contain none of the listed words fall to the day
      // factor of 1.
      string durationUnit = customDosageOrder.DurationUnit.ToString().Trim().ToLower();

      decimal durationUnitFactor = 1.0M;
      if (durationUnit.Contains("minute"))
      {
        durationUnitFactor = 0.0006944444444444444444444444M;
      }
      else if (durationUnit.Contains("hour"))
      {
        durationUnitFactor = 0.0416666666666666666666666667M;
      }
      else if (durationUnit.Contains("week"))
      {
        durationUnitFactor = 7.0M;
      }
      else if (durationUnit.Contains("month"))
      {
        durationUnitFactor = 30.0M;
      }
      else if (durationUnit.Contains("year"))
      {
        durationUnitFactor = 365.0M;
      }
      else
      {
        // assuming day
        durationUnitFactor = 1.0M;
      }

      dur = duration * durationUnitFactor;
      if (dur == 0)
      {
        Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "duration is zero", string.Empty));
        return result;
      }

      // The interval text is read either as a count per unit or as a spacing, as chosen by
      // IntervalType. The other variable is set to 1 so it drops out of the product or quotient
      // below. Both modes need non-empty text that yields a non-zero value.
      if (customDosageOrder.IntervalType == Interval.Frequency)
      {
        intv = 1.0M;
        if (customDosageOrder.Interval.Trim().Length == 0)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "interval missing", string.Empty));
          return result;
        }
        else
        {
          int p = 0, q = 0, val = 0;
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Interval.Trim(), ref p, ref q);
          // The high value is used when it is positive, otherwise the low value, matching
          // ValidateDosing.
          val = q > 0 ? q : p;
          try
          {
            freq = Convert.ToDecimal(val);
          }
          catch (Exception e)
          {
            Logger.Error(e.Message);
            Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "frequency conversion error", string.Empty));
            return result;
          }

          if (freq == 0)
          {
            Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "frequency is zero", string.Empty));
            return result;
          }
        }
      }
      else
      {
        freq = 1.0M;
        if (customDosageOrder.Interval.Trim().Length == 0)
        {
          Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "interval missing", string.Empty));
          return result;
        }
        else
        {
          int p = 0, q = 0, val = 0;
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Interval.Trim(), ref p, ref q);
          val = q > 0 ? q : p;
          try
          {
            intv = Convert.ToDecimal(val);
          }
          catch (Exception e)
          {
            Logger.Error(e.Message);
            Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "interval conversion error", string.Empty));
            return result;
          }

          if (intv == 0)
          {
            Logger.Error(string.Format(Resources.ERROR_MISSING_DATA_CALCULATE_DOSING_QTY_AND_DURATION, "interval is zero", string.Empty));
            return result;
          }
        }
      }

      // The interval unit factors match the stored-order calculation: how many of that unit fit in
      // one day, with unknown names treated as a day.
      string intervalUnit = customDosageOrder.IntervalUnit.ToString().ToLower();

      decimal intervalUnitFactor = 1.0M;
      if (intervalUnit.Contains("minute"))
      {
        intervalUnitFactor = 1440.0M;
      }
      else if (intervalUnit.Contains("hour"))
      {
        intervalUnitFactor = 24.0M;
      }
      else if (intervalUnit.Contains("week"))
      {
        intervalUnitFactor = 0.1428571428571428571428571429M;
      }
      else if (intervalUnit.Contains("month"))
      {
        intervalUnitFactor = 0.0333333333333333333333333333M;
      }
      else if (intervalUnit.Contains("year"))
      {
        intervalUnitFactor = 0.0027397260273972602739726027M;
      }
      else
      {
        // assuming day
        intervalUnitFactor = 1.0M;
      }

      // The branch follows IntervalType directly rather than comparing interval and frequency.
      // Example: 1.5 units every 8 hours for 7 days gives 1.5 × 7 × 24 / 8 = 31.5.
      if (customDosageOrder.IntervalType == Interval.Interval)
      {
        intvDur = doseForm * (dur * intervalUnitFactor / intv);
      }
      else
      {
        intvDur = doseForm * dur * intervalUnitFactor * freq;
      }

      if (intvDur > 0)
      {
        dispQty = intvDur;
        if ((intvDur % dispQty) > 0)
        {
          dispQty += 1;
        }
      }

      if (dur > 0)
      {
        dur2 = dur;
        if ((dur % dur2) > 0)
        {
          dur2 += 1;
        }
      }

      // A course shorter than a day, such as 6 hours giving 0.25, is reported as 1 day rather than
      // being truncated to 0 by the int cast below.
      if (dur2 > 0 && dur2 < 1)
      {
        dur2 = 1;
      }

      // With the MED_ROUND_SIG_QTY preference on, the quantity is rounded up to a whole number, so
      // 31.5 becomes 32. Otherwise it keeps up to five decimal places and stays 31.5. The
      // preference defaults to false and is looked up for the session's enterprise, practice and
      // user.
      bool enableMedRound = PreferenceHelper.GetUserPreference<bool>(false, MED_ROUND_SIG_QTY, this.Session.EnterpriseId, this.Session.PracticeId, this.Session.UserId);
      result.IsCalculated = true;
      result.Quantity = enableMedRound ? Math.Ceiling(dispQty) : Math.Round(dispQty, 5);
      // The cast to int drops any fraction, so a course of 7.5 days reports 7.
      result.Duration = (int)dur2;
      return result;
    }

    /// <summary>
    /// Build custom dosage order from dosage order identified by poeostrid.
    /// </summary>
    /// <param name="poeostrid">The Poe Ost Rid of the dosage order.</param>
    /// <returns>Custom dosage order.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public GalraNo.Contract.MedicationMaster.CustomDosageOrder GetCustomDosageOrderFromDosageOrder(int poeostrid)
    {
      // Looks up the stored order and hands it to the static builder. A missing order is logged
      // and gives null rather than an empty custom order.
      DosageOrder dosageOrder = null;
      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        dosageOrder = service.GetDosageOrderFromPoeostrid(poeostrid);
      }

      if (dosageOrder == null)
      {
        Logger.Error(string.Format("dosage order not found, unable to construct custom dosage order for ({0})", poeostrid));
        return null;
      }

      return GetCustomDosageOrderFromDosageOrder(dosageOrder);
    }

    /// <summary>
    /// Gets a custom dosage order for a given custom dosage order ID
    /// </summary>
    /// <param name="id">The ID of the dosage order to retrieve.</param>
    /// <param name="transactionId">The ID of the transaction.</param>
    /// <returns>The custom dosage order with the given ID.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public GalraNo.Contract.MedicationMaster.CustomDosageOrder GetCustomDosageOrderForId(Guid id, Guid transactionId)
    {
      // Builds an editable custom order from a custom order record and writes numbers as text
      // ranges in low-high form. A duration or interval unit it cannot map makes the whole method
      // return null, while a bad quantity is only logged and the build continues.
      GalraNo.Contract.MedicationMaster.CustomDosageOrder customDosageOrder = null;
      GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder = null;
      using (var service = this.CreateService<IMedicationMasterDataAccess>())
      {
        dosageOrder = service.GetCustomDosageOrder(id, transactionId);
      }

      if (dosageOrder == null)
      {
        Logger.Error(string.Format("dosage order not found, unable to construct custom dosage order for ({0})", id));
        return null;
      }

      customDosageOrder = new GalraNo.Contract.MedicationMaster.CustomDosageOrder();

      customDosageOrder.GcnSeqNo = dosageOrder.GcnSeqNo.ToString();

      // Unlike the static builder, the dosage here is always the low value.
      customDosageOrder.Dosage = dosageOrder.DosageLow;
      customDosageOrder.DosageUnit = dosageOrder.DosageUnitLow;

      try
      {
        // TryParse leaves 0 when it cannot read the text, so an unreadable low amount skips the
        // quantity block without an exception.
        double lowDosageFormAmount = 0, highDosageFormAmount = 0;
        double.TryParse(dosageOrder.DosageFormAmountLow, out lowDosageFormAmount);
        double.TryParse(dosageOrder.DosageFormAmountHigh, out highDosageFormAmount);

        if (lowDosageFormAmount > 0)
        {
          customDosageOrder.Quantity = string.Format("{0}", lowDosageFormAmount);

          // Whole numbers are written without a decimal part: 2.0 gives 2 because 2 % 2 is 0. For
          // 2.5 the remainder 0.5 keeps 2.5. For values under 1 the cast gives 0, the double
          // remainder is NaN, and the value is kept as written.
          if ((lowDosageFormAmount % (int)lowDosageFormAmount) == 0)
          {
            customDosageOrder.Quantity = string.Format("{0}", (int)lowDosageFormAmount);
          }

          // A larger high amount is appended as a range, so low 1 and high 2 give 1-2.
          if (highDosageFormAmount > lowDosageFormAmount)
          {
            if ((highDosageFormAmount % (int)highDosageFormAmount) == 0)
            {
              customDosageOrder.Quantity = string.Format("{0}-{1}", customDosageOrder.Quantity, (int)highDosageFormAmount);
            }
            else
            {
              customDosageOrder.Quantity = string.Format("{0}-{1}", customDosageOrder.Quantity, highDosageFormAmount);
            }
          }

          // DosagePerUnit is the dosage for one quantity unit; for example, 500 over 2 units gives
          // 250. CalculateDosage later multiplies it by the edited quantity.
          customDosageOrder.DosagePerUnit = dosageOrder.DosageLow / lowDosageFormAmount;
        }
      }
      catch (Exception e)
      {
        Logger.Error(e.Message);
        Logger.Error(string.Format("quantity conversion error while constructing custom dosage order for ({0})", id));
      }

      // Duration text follows the same pattern, except that a larger high value is always cast to
      // int, so a high end of 14.5 shows as 14.
      if (dosageOrder.DurationLow > 0)
      {
        customDosageOrder.Duration = string.Format("{0}", dosageOrder.DurationLow);

        if ((dosageOrder.DurationLow % (int)dosageOrder.DurationLow) == 0)
        {
          customDosageOrder.Duration = string.Format("{0}", (int)dosageOrder.DurationLow);
        }

        if (dosageOrder.DurationHigh > dosageOrder.DurationLow)
        {
          customDosageOrder.Duration = string.Format("{0}-{1}", customDosageOrder.Duration, (int)dosageOrder.DurationHigh);
        }
      }

      // The high-side unit wins when it has text. An empty unit clears Duration. Unit text that
      // matches none of the listed words aborts the whole build with null.
      string durationUnit = dosageOrder.DurationUnitHigh.Trim().Length > 0
        ? dosageOrder.DurationUnitHigh.Trim().ToLower()
        : dosageOrder.DurationUnitLow.Trim().ToLower();

      if (durationUnit.Length == 0)
      {
        customDosageOrder.Duration = string.Empty;
      }
      else if (durationUnit.Contains("hour"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.HOUR;
      }
      else if (durationUnit.Contains("minute"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.MIN;
      }
      else if (durationUnit.Contains("day"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.DAY;
      }
      else if (durationUnit.Contains("week"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.WEEK;
      }
      else if (durationUnit.Contains("month"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.MONTH;
      }
      else if (durationUnit.Contains("bedtime"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.QHS;
      }
      else if (durationUnit.Contains("morning"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.QAM;
      }
      else if (durationUnit.Contains("evening"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.QPM;
      }
      else
      {
        Logger.Error(string.Format("unsuppored duration unit ({0}) encountered while constructing custom dosage order for ({1})", durationUnit, id));
        return null;
      }

      // Frequency and interval take the larger of each pair here, unlike the static builder, which
      // takes the high value whenever it is positive.
      double frequency = dosageOrder.FrequencyHigh > dosageOrder.FrequencyLow ? dosageOrder.FrequencyHigh : dosageOrder.FrequencyLow;
      double interval = dosageOrder.IntervalHigh > dosageOrder.IntervalLow ? dosageOrder.IntervalHigh : dosageOrder.IntervalLow;

      if (frequency > 0 || interval > 0)
      {
        // An interval with at most one dose per unit is shown as a spacing, such as every 6 hours;
        // otherwise it is shown as a count, such as 3 times per day. Both values are cast to int,
        // so 1.5 shows as 1. When the chosen low value is 0, Interval is not written, though
        // IntervalType still is.
        if (interval > 0 && frequency <= 1)
        {
          if (dosageOrder.IntervalLow > 0)
          {
            customDosageOrder.Interval = string.Format("{0}", (int)dosageOrder.IntervalLow);

            if (dosageOrder.IntervalHigh > dosageOrder.IntervalLow)
            {
              customDosageOrder.Interval = string.Format("{0}-{1}", customDosageOrder.Interval, (int)dosageOrder.IntervalHigh);
            }
          }

          customDosageOrder.IntervalType = Interval.Interval;
        }
        else
        {
          if (dosageOrder.FrequencyLow > 0)
          {
            customDosageOrder.Interval = string.Format("{0}", (int)dosageOrder.FrequencyLow);

            if (dosageOrder.FrequencyHigh > dosageOrder.FrequencyLow)
            {
              customDosageOrder.Interval = string.Format("{0}-{1}", customDosageOrder.Interval, (int)dosageOrder.FrequencyHigh);
            }
          }

          customDosageOrder.IntervalType = Interval.Frequency;
        }

        // An empty interval unit clears Interval, and unknown unit text again aborts with null.
        // When both frequency and interval are 0, this whole block is skipped and the interval
        // fields keep their constructed values.
        string intervalUnit = dosageOrder.IntervalUnitHigh.Trim().Length > 0
          ? dosageOrder.IntervalUnitHigh.Trim().ToLower()
          : dosageOrder.IntervalUnitLow.Trim().ToLower();

        if (intervalUnit.Length == 0)
        {
          customDosageOrder.Interval = string.Empty;
        }
        else if (intervalUnit.Contains("hour"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.HOUR;
        }
        else if (intervalUnit.Contains("minute"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.MIN;
        }
        else if (intervalUnit.Contains("day"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.DAY;
        }
        else if (intervalUnit.Contains("week"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.WEEK;
        }
        else if (intervalUnit.Contains("month"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.MONTH;
        }
        else if (intervalUnit.Contains("bedtime"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.QHS;
        }
        else if (intervalUnit.Contains("morning"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.QAM;
        }
        else if (intervalUnit.Contains("evening"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.QPM;
        }
        else
        {
          Logger.Error(string.Format("unsuppored interval unit ({0}) encountered while constructing custom dosage order for ({1})", intervalUnit, id));
          return null;
        }
      }

      // Administration text is lowercased and then title-cased with an en-US culture, so BY MOUTH
      // becomes By Mouth. If formatting throws, the lowercased text is kept.
      string localAdminDirection = dosageOrder.AdminDirection.Trim().ToLower();
      if (localAdminDirection.Length > 0)
      {
        try
        {
          System.Globalization.CultureInfo info = new System.Globalization.CultureInfo("en-US", false);
          customDosageOrder.Admin = info.TextInfo.ToTitleCase(localAdminDirection);
        }
        catch (Exception e)
        {
          Logger.Error(e.Message);
          Logger.Error(string.Format("error formatting administration string while constructing custom dosage order for ({0})", id));
          customDosageOrder.Admin = localAdminDirection;
        }
      }

      string quantityUnit = dosageOrder.DosageFormAmountUnitHigh.Trim().Length > 0
        ? dosageOrder.DosageFormAmountUnitHigh.Trim().ToLower()
        : dosageOrder.DosageFormAmountUnitLow.Trim().ToLower();

      // The quantity unit is matched against the full sig unit list ignoring case, and the list's
      // own spelling is stored. OriginalQuantityUnit copies it so CalculateDosage can later tell
      // whether the user switched units. An unknown unit is only logged.
      if (quantityUnit.Length > 0)
      {
        IEnumerable<SigUnit> sigUnits = null;
        using (var service = this.CreateService<IMedicationMasterDataAccess>())
        {
          sigUnits = service.GetAllSigUnits();
        }

        SigUnit unit = sigUnits.Where(s => s.UnitDescription.ToLower().Trim() == quantityUnit).FirstOrDefault();
        if (unit != null)
        {
          customDosageOrder.QuantityUnit = unit.UnitDescription;
        }
        else
        {
          Logger.Error(string.Format("unknown quantity unit ({0}) encountered while constructing custom dosage order for ({1})", quantityUnit, id));
        }

        customDosageOrder.OriginalQuantityUnit = customDosageOrder.QuantityUnit;
      }

      // Route is title-cased the same way as the administration text.
      string localRoute = dosageOrder.Route.Trim().ToLower();
      if (localRoute.Length > 0)
      {
        try
        {
          System.Globalization.CultureInfo info = new System.Globalization.CultureInfo("en-US", false);
          customDosageOrder.Route = info.TextInfo.ToTitleCase(localRoute);
        }
        catch (Exception e)
        {
          Logger.Error(e.Message);
          Logger.Error(string.Format("error formatting route string while constructing custom dosage order for ({0})", id));
          customDosageOrder.Route = localRoute;
        }
      }

      // When both texts exist, the custom text replaces the stored one rather than being appended,
      // unlike the static builder.
      string fdbAdditionalText = dosageOrder.AdditionalTextFdb.Trim();
      if (fdbAdditionalText.Length > 0)
      {
        customDosageOrder.AdditionalText = fdbAdditionalText;
      }

      string customAdditionalText = dosageOrder.AdditionalTextCustom.Trim();
      if (customAdditionalText.Length > 0)
      {
        customDosageOrder.AdditionalText = customAdditionalText;
      }

      return customDosageOrder;
    }

    /// <summary>
    /// Gets a sig from the given custom dosage order.
    /// </summary>
    /// <param name="customDosageOrder">The custom dosage order to use in constructing the sig.</param>
    /// <returns>The validation result with the sig text and dosage.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public SigFromCustomDosageOrderResult GetSigFromCustomDosageOrder(GalraNo.Contract.MedicationMaster.CustomDosageOrder customDosageOrder)
    {
      // Validation only checks that the quantity, interval and duration text can be parsed. On
      // failure the result carries the errors, with an empty sig and zero dosage.
      SigFromCustomDosageOrderResult result = ValidateCustomDosageOrder(customDosageOrder);
      if (!result.Succeeded)
      {
        return result;
      }

      // CalculateDosage changes and returns the same object the caller passed, so the caller's
      // order also gets the new Dosage.
      customDosageOrder = CalculateDosage(customDosageOrder);
      result.Dosage = customDosageOrder.Dosage;
      result.Sig = GetSigTextFromCustomDosageOrder(customDosageOrder);
      return result;
    }

    /// <summary>
    /// Gets the sig text from the given dosage order.
    /// </summary>
    /// <param name="dosageOrder">The dosage order to build the sig from.</param>
    /// <returns>The sig text from the given dosage order.</returns>
    [OperationBehavior(TransactionScopeRequired = false)]
    public string GetSigFromDosageOrder(GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder)
    {
      // A public wrapper over the private text builder; a stored SigDescription is returned as it
      // is.
      return this.GetSigTextFromDosageOrder(dosageOrder);
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Build text oriented sig from the properties of dosage order.
    /// </summary>
    /// <param name="dosageOrder">The dosage order to use in building the sig text.</param>
    /// <returns>String containing text oriented sig.</returns>
    private string GetSigTextFromDosageOrder(GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder)
    {
      // The text is built from the route prefix, the amount or amount range, the amount unit, the
      // by-route phrase, the frequency or interval, the duration, and then the two additional
      // texts, joined by spaces. A stored description skips all of this.
      StringBuilder sig = new StringBuilder();

      // check missing sigs
      if (!string.IsNullOrEmpty(dosageOrder.SigDescription))
      {
        return dosageOrder.SigDescription;
      }

      // The route prefix comes from RouteDescriptionCode and can be Unknown even when Route has
      // text. Route is still appended later in the by-route phrase.
      string route = this.GetRouteDescription(dosageOrder);
      this.GetDosage(dosageOrder);
      string frequencyInterval = this.GetFrequencyInterval(dosageOrder);
      string duration = this.GetDuration(dosageOrder);

      // Construct SIG
      sig.Append(route);

      // An amount is shown only when it reads as a positive number. The high amount is added only
      // when it differs from the low amount, joined by a dash if a low amount was shown.
      if (dosageOrder.DosageFormAmountLow.ConvertFractionToDouble() > 0)
      {
        sig.Append(sig.Length > 0 ? " " : string.Empty);
        // TrimDecimalString drops trailing zeros, so 2.50 is shown as 2.5.
        sig.Append(this.TrimDecimalString(dosageOrder.DosageFormAmountLow));
      }

      if (dosageOrder.DosageFormAmountHigh.ConvertFractionToDouble() > 0 && dosageOrder.DosageFormAmountHigh.ConvertFractionToDouble() != dosageOrder.DosageFormAmountLow.ConvertFractionToDouble())
      {
        sig.Append(dosageOrder.DosageFormAmountLow.ConvertFractionToDouble() > 0 ? " - " : " ");
        sig.Append(this.TrimDecimalString(dosageOrder.DosageFormAmountHigh));
      }

      if (!string.IsNullOrEmpty(dosageOrder.DosageFormAmountUnitLow))
      {
        sig.Append(" ");
        sig.Append(dosageOrder.DosageFormAmountUnitLow);
      }

      if (!string.IsNullOrEmpty(dosageOrder.Route))
      {
        sig.Append(" by ");
        sig.Append(dosageOrder.Route);
        sig.Append(" route ");
        sig.Append(" ");
      }

      sig.Append(frequencyInterval);
      sig.Append(duration);

      // A space is added before each additional text unless the sig already ends with one. The
      // final TrimEnd removes the trailing spaces that the fragments leave.
      if (!string.IsNullOrEmpty(dosageOrder.AdditionalTextFdb))
      {
        if (!sig.ToString().EndsWith(" "))
        {
          sig.Append(" ");
        }

        sig.Append(dosageOrder.AdditionalTextFdb);
      }

      if (!string.IsNullOrEmpty(dosageOrder.AdditionalTextCustom))
      {
        if (!sig.ToString().EndsWith(" "))
        {
          sig.Append(" ");
        }

        sig.Append(dosageOrder.AdditionalTextCustom);
      }

      return sig.ToString().TrimEnd();
    }

    /// <summary>
    /// Builds route description from dosage order properties.
    /// </summary>
    /// <param name="dosageOrder">The dosage order to use in building the route description.</param>
    /// <returns>Formatted route description.</returns>
    private string GetRouteDescription(GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder)
    {
      // Code 2 selects the primary administration text, code 3 selects the secondary one, and any
      // other code gives the literal Unknown.
      string route = string.Empty;
      switch (dosageOrder.RouteDescriptionCode)
      {
        case 2:
          route = dosageOrder.AdminDirection;
          break;
        case 3:
          route = dosageOrder.AdminDirectionSecondary;
          break;
        default:
          route = "Unknown";
          break;
      }

      return route;
    }

    /// <summary>
    /// Builds dosage from dosage order properties.
    /// </summary>
    /// <param name="dosageOrder">The dosage order to use in building the dosage.</param>
    /// <returns>Formatted dosage.</returns>
    private string GetDosage(GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder)
    {
      // Produces text such as (500mg to 1000 mg), with no space after the low amount, and adds the
      // high part only when DosageHigh is positive. It returns empty when the low dosage or its
      // unit is missing.
      StringBuilder dosage = new StringBuilder();

      // (x to y units)
      if (dosageOrder.DosageLow > 0 && !string.IsNullOrEmpty(dosageOrder.DosageUnitLow))
      {
        dosage.Append("(");
        dosage.Append(dosageOrder.DosageLow.ToString());
        dosage.Append(dosageOrder.DosageUnitLow);
        if (dosageOrder.DosageHigh > 0)
        {
          dosage.Append(" to ");
          dosage.Append(dosageOrder.DosageHigh.ToString());
          dosage.Append(" ");
          dosage.Append(dosageOrder.DosageUnitHigh);
        }

        dosage.Append(")");
      }

      return dosage.ToString();
    }

    /// <summary>
    /// Writes the interval phrase when the larger interval value exceeds the larger frequency
    /// value, and the frequency phrase otherwise; the output always ends in a space. Examples:
    /// interval 6 in hours gives every 6 hours, interval 1 gives every hour, frequency 3 per day
    /// gives 3 times every day, and frequency 1 gives every day.
    /// </summary>
    private string GetFrequencyInterval(GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder)
    {
      StringBuilder frequencyInterval = new StringBuilder();
      double frequency = dosageOrder.FrequencyHigh > dosageOrder.FrequencyLow ? dosageOrder.FrequencyHigh : dosageOrder.FrequencyLow;
      double interval = dosageOrder.IntervalHigh > dosageOrder.IntervalLow ? dosageOrder.IntervalHigh : dosageOrder.IntervalLow;

      // build interval
      if (interval > frequency)
      {
        if (dosageOrder.IntervalHigh > dosageOrder.IntervalLow)
        {
          frequencyInterval.AppendFormat("every {0} - {1} ", dosageOrder.IntervalLow, dosageOrder.IntervalHigh);
        }
        else
        {
          if (dosageOrder.IntervalLow == 1)
          {
            frequencyInterval.Append("every ");
          }
          else
          {
            frequencyInterval.AppendFormat("every {0} ", dosageOrder.IntervalLow);
          }
        }

        // Plural form depends only on IntervalLow, so a range of 4 - 6 gets hours because its low
        // end is 4.
        if (dosageOrder.IntervalLow == 1)
        {
          frequencyInterval.AppendFormat("{0} ", dosageOrder.IntervalUnitLow);
        }
        else
        {
          frequencyInterval.AppendFormat("{0}s ", dosageOrder.IntervalUnitLow);
        }
      }
      else
      {
        // build frequency
        if (dosageOrder.FrequencyHigh > dosageOrder.FrequencyLow)
        {
          frequencyInterval.AppendFormat("{0} - {1} times every ", dosageOrder.FrequencyLow, dosageOrder.FrequencyHigh);
        }
        else
        {
          if (dosageOrder.FrequencyLow == 1)
          {
            frequencyInterval.Append("every ");
          }
          else
          {
            frequencyInterval.AppendFormat("{0} times every ", dosageOrder.FrequencyLow);
          }
        }

        frequencyInterval.AppendFormat("{0} ", dosageOrder.IntervalUnitLow);
      }

      return frequencyInterval.ToString();
    }

    /// <summary>
    /// Builds the for-N-unit phrase with a simple plural. A unit without a trailing s gets one when
    /// the low duration is above 1, so 10 and day give for 10 days. A unit already ending in s
    /// loses it when the low duration is 1 or less, so 1 and days give for 1 day. Returns empty
    /// when DurationLow is not positive.
    /// </summary>
    private string GetDuration(GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder)
    {
      StringBuilder duration = new StringBuilder();
      if (dosageOrder.DurationLow > 0)
      {
        duration.Append("for ");
        duration.Append(dosageOrder.DurationLow.ToString());
        duration.Append(" ");
        // A positive DurationHigh adds the word to and the high value after the low value.
        if (dosageOrder.DurationHigh > 0)
        {
          duration.Append(" to ");
          duration.Append(dosageOrder.DurationHigh.ToString());
          duration.Append(" ");
        }

        if (!dosageOrder.DurationUnitLow.EndsWith("s"))
        {
          duration.Append(dosageOrder.DurationUnitLow);
          if (dosageOrder.DurationLow > 1)
          {
            duration.Append("s ");
          }
        }
        else
        {
          if (dosageOrder.DurationLow <= 1)
          {
            duration.Append(dosageOrder.DurationUnitLow.Substring(0, dosageOrder.DurationUnitLow.Length - 1));
          }
          else
          {
            duration.Append(dosageOrder.DurationUnitLow);
            duration.Append(" ");
          }
        }
      }

      return duration.ToString();
    }

    /// <summary>
    /// Reformats numeric text through double, dropping trailing zeros and a needless decimal point:
    /// 2.50 becomes 2.5 and 3.0 becomes 3. Text that cannot be parsed comes back unchanged.
    /// </summary>
    private string TrimDecimalString(string decimalString)
    {
      string result = decimalString;

      double val = 0;
      if (double.TryParse(decimalString, out val))
      {
        result = val.ToString();
      }

      return result;
    }

    /// <summary>
    /// Turns a pediatric row into display text for a weight in kilograms. A row without data gives
    /// the not-available message. Weight 0 shows the range unscaled, and a weight outside 0.1 to
    /// 999 gives N/A. Rows without /KG units show their fixed amounts. Per-kilogram rows are
    /// multiplied by the weight and capped by the Nte amount.
    /// </summary>
    private string CalculatePediatricDosing(double weight, PediatricDosingInformation pdi)
    {
      string result = string.Empty;
      string pediatricDoseUnits = pdi.DoseUnits == null ? string.Empty : pdi.DoseUnits;

      if (pdi.MinQuantity == NO_DATA && pdi.MaxQuantity == NO_DATA)
      {
        return Resources.DOSAGE_NOT_AVAILABLE;
      }

      // A /DAY suffix is cut at the last slash, so MG/KG/DAY becomes MG/KG. The match is
      // case-sensitive and ignores a slash at position 0.
      if (pediatricDoseUnits.IndexOf("/DAY") > 0)
      {
        pediatricDoseUnits = pediatricDoseUnits.Substring(0, pediatricDoseUnits.LastIndexOf("/"));
      }

      // With weight 0, the stored range is shown unscaled with the trimmed units.
      if (weight == 0)
      {
        return this.BuildDosageInfo(pdi.MinQuantity.ToString(), pdi.MaxQuantity.ToString(), pediatricDoseUnits);
      }

      if (weight < 0.1 || weight > 999)
      {
        return "N/A";
      }

      // Units without /KG are fixed doses. With no units at all, MinUnits and MaxUnits are shown
      // with DrugForm; otherwise MinQuantity and MaxQuantity are shown with the units. NO_DATA
      // values are set to 0 on the row object itself, and a pair that is all zero gives empty
      // text.
      if (pediatricDoseUnits.IndexOf("/KG") == -1)
      {
        // Non-weight based
        if (pediatricDoseUnits.Length == 0)
        {
          if (pdi.MinUnits == NO_DATA)
          {
            pdi.MinUnits = 0;
          }

          if (pdi.MaxUnits == NO_DATA)
          {
            pdi.MaxUnits = 0;
          }

          if (pdi.MinUnits == 0 && pdi.MaxUnits == 0)
          {
            result = string.Empty;
          }
          else
          {
            result = this.BuildDosageInfo(pdi.MinUnits.ToString(), pdi.MaxUnits.ToString(), pdi.DrugForm);
          }
        }
        else
        {
          if (pdi.MinQuantity == NO_DATA)
          {
            pdi.MinQuantity = 0;
          }

          if (pdi.MaxQuantity == NO_DATA)
          {
            pdi.MaxQuantity = 0;
          }

          if (pdi.MinQuantity == 0 && pdi.MaxQuantity == 0)
          {
            result = string.Empty;
          }
          else
          {
            result = this.BuildDosageInfo(pdi.MinQuantity.ToString(), pdi.MaxQuantity.ToString(), pediatricDoseUnits);
          }
        }
      }
      else
      {
        // Weight-based example: 20 kg at 10 to 15 per kg gives 200 to 300. An Nte amount of 250
        // then caps the maximum at 250, and the minimum is clamped to at most the maximum.
        double minDose = weight * pdi.MinQuantity;
        double maxDose = weight * pdi.MaxQuantity;
        double nteDose = pdi.NteQuantity;
        string nteDoseUnits = pdi.NteDoseUnits;

        // When the row has no Nte unit, one is derived. If the units contain /DAY in any case, the
        // text before the first slash is joined to DoseUnits from the last slash position, so
        // mg/kg/day gives mg/day. Otherwise the dose units are reused.
        if (string.IsNullOrEmpty(nteDoseUnits))
        {
          if (pediatricDoseUnits.ToUpper().Contains("/DAY"))
          {
            int firstDivision = pediatricDoseUnits.IndexOf("/");
            var lastDivision = 0;
            if (firstDivision > 0)
            {
              lastDivision = pediatricDoseUnits.LastIndexOf("/");
            }

            if (firstDivision > 0 && lastDivision > firstDivision)
            {
              nteDoseUnits = pediatricDoseUnits.Substring(0, firstDivision) + pdi.DoseUnits.Substring(lastDivision);
            }
          }
          else
          {
            nteDoseUnits = pediatricDoseUnits;
          }
        }

        // If the per-kilogram quantities give zero, the row's unit amounts are scaled instead, and
        // the Nte unit values replace the Nte quantity and its unit.
        if (0 == minDose && 0 == maxDose)
        {
          minDose = weight * pdi.MinUnits;
          maxDose = weight * pdi.MaxUnits;
          nteDoseUnits = pdi.NteUnitsForm;
          nteDose = pdi.NteUnits;
        }

        // A non-positive Nte amount means no cap is applied.
        if (nteDose > 0)
        {
          maxDose = nteDose < maxDose ? nteDose : maxDose;
        }

        minDose = minDose < maxDose ? minDose : maxDose;
        result = this.BuildDosageInfo(minDose.ToString(), maxDose.ToString(), nteDoseUnits);
      }

      return result;
    }

    /// <summary>
    /// Builds dosage info.
    /// </summary>
    /// <param name="minDose">The minimum dose.</param>
    /// <param name="maxDose">The maximum dose.</param>
    /// <param name="units">The dose units.</param>
    /// <returns>A formatted geriatric or pediatric dose string.</returns>
    private string BuildDosageInfo(string minDose, string maxDose, string units)
    {
      // Both bounds are rounded to two decimal places only when both parse as decimals, so 12.3456
      // becomes 12.35; otherwise the original texts are used. Math.Round on decimal uses banker's
      // rounding by default, so 0.125 becomes 0.12.
      decimal min = 0, max = 0;
      string vmin = minDose, vmax = maxDose;
      if (decimal.TryParse(minDose, out min) && decimal.TryParse(maxDose, out max))
      {
        min = Math.Round(min, 2);
        max = Math.Round(max, 2);
        vmin = min.ToString();
        vmax = max.ToString();
      }

      string vunits = units == null ? string.Empty : units;
      // The resource string is chosen by whether the units contain /DAY in any case. Both formats
      // receive min, units, max and units in that order, and null units become empty.
      if (vunits.ToUpper().Contains("/DAY"))
      {
        return string.Format(Resources.DOSAGE_INFO, vmin, vunits, vmax, vunits);
      }
      else
      {
        return string.Format(Resources.DOSAGE_INFO_DAILY, vmin, vunits, vmax, vunits);
      }
    }

    /// <summary>
    /// Returns doses per day for a unit name, which must be lowercase and singular because the
    /// switch compares exact strings. Names outside the switch, such as year or a plural, leave the
    /// result at 0, which makes the daily dose 0 in ValidateDosing.
    /// </summary>
    private double GetTimesPerDay(string intervalUnit, double interval, double frequency)
    {
      // assume 24 hours in one day
      double result = 0;

      // An empty unit counts as one dose per day.
      if (string.IsNullOrEmpty(intervalUnit))
      {
        return 1;
      }

      // Above one time per unit, or with no interval, the count is scaled to a day: 3 times per
      // hour gives 72. Otherwise the interval is used: every 8 hours gives 3.
      if (frequency > 1 || interval <= 0)
      {
        switch (intervalUnit)
        {
          case "minute":
            result = frequency * 1440;
            break;
          case "hour":
            result = frequency * 24;
            break;
          case "day":
          case "morning":
          case "bedtime":
          case "evening":
            result = frequency;
            break;
          case "week":
            result = frequency / 7;
            break;
          case "month":
            result = frequency / 30;
            break;
        }
      }
      else
      {
        switch (intervalUnit)
        {
          case "minute":
            result = 1440 / interval;
            break;
          case "hour":
            result = 24 / interval;
            break;
          case "day":
          case "morning":
          case "bedtime":
          case "evening":
            // The day-like units share one formula, so every 2 days gives 0.5.
            result = 1 / interval;
            break;
          case "week":
            // Week and month intervals count one dose per interval times the period length in
            // days.
            result = 1 / (interval * 7);
            break;
          case "month":
            // Example: every 1 month gives 1 / 30, about 0.033 doses per day.
            result = 1 / (interval * 30);
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// Get sig by id.
    /// </summary>
    /// <param name="providerId">Identity of the provider.</param>
    /// <param name="criteria">Dosing criteria related to sig.</param>
    /// <returns>Sig object.</returns>
    private Sig GetSigById(Guid providerId, DosingCriteria criteria)
    {
      // Passes providerId as both the target and the current provider, so only one custom list is
      // fetched. The sig must match both the order key and the custom id, and null is returned
      // when none does.
      IEnumerable<Sig> sigs = this.GetFullSigList(criteria.GcnSeqNo, providerId, providerId);
      return sigs.Where(s => s.SigKey == criteria.PoeostrId && s.CustomSigId == criteria.CustomSigId).FirstOrDefault();
    }

    /// <summary>
    /// Build custom dosage order from the given dosage order.
    /// </summary>
    /// <param name="dosageOrder">The dosage order to use in constructing the custom dosage order.</param>
    /// <returns>Custom dosage order.</returns>
    private static GalraNo.Contract.MedicationMaster.CustomDosageOrder GetCustomDosageOrderFromDosageOrder(GalraNo.Contract.MedicationMaster.DosageOrder dosageOrder)
    {
      // Builds an editable custom order from a stored order and keeps unit names as stored. Unlike
      // GetCustomDosageOrderForId, dosage is the larger of low and high and both additional texts
      // are joined. Empty units default to day, while minute and time-of-day units abort with
      // null. Frequency and interval take the high value whenever it is positive.
      if (dosageOrder == null)
      {
        Logger.Error("dosage order not provided, unable to construct custom dosage order");
        return null;
      }

      GalraNo.Contract.MedicationMaster.CustomDosageOrder customDosageOrder = new GalraNo.Contract.MedicationMaster.CustomDosageOrder();

      customDosageOrder.GcnSeqNo = dosageOrder.GcnSeqNo.ToString();

      customDosageOrder.Dosage = dosageOrder.DosageHigh > dosageOrder.DosageLow ? dosageOrder.DosageHigh : dosageOrder.DosageLow;
      customDosageOrder.DosageUnit = dosageOrder.DosageUnitLow;
      customDosageOrder.Admin = dosageOrder.AdminDirection;

      // When custom text exists, it is joined after the stored additional text with a space.
      if (dosageOrder.AdditionalTextFdb.Length > 0)
      {
        customDosageOrder.AdditionalText = dosageOrder.AdditionalTextFdb;
      }

      if (dosageOrder.AdditionalTextCustom.Length > 0)
      {
        customDosageOrder.AdditionalText = string.Format("{0} {1}", customDosageOrder.AdditionalText, dosageOrder.AdditionalTextCustom);
      }

      customDosageOrder.Route = dosageOrder.Route;

      // check missing quantity information
      try
      {
        double lowDosageFormAmount = Convert.ToDouble(dosageOrder.DosageFormAmountLow);
        double highDosageFormAmount = Convert.ToDouble(dosageOrder.DosageFormAmountHigh);

        customDosageOrder.Quantity = lowDosageFormAmount.ToString();

        // Uses the same whole-number formatting as GetCustomDosageOrderForId: 2.0 gives 2 and 2.5
        // stays 2.5.
        if ((lowDosageFormAmount % (int)lowDosageFormAmount) == 0)
        {
          customDosageOrder.Quantity = string.Format("{0}", (int)lowDosageFormAmount);
        }

        if (highDosageFormAmount > lowDosageFormAmount)
        {
          if ((highDosageFormAmount % (int)highDosageFormAmount) == 0)
          {
            customDosageOrder.Quantity = string.Format("{0}-{1}", customDosageOrder.Quantity, (int)highDosageFormAmount);
          }
          else
          {
            customDosageOrder.Quantity = string.Format("{0}-{1}", customDosageOrder.Quantity, highDosageFormAmount);
          }
        }

        if (lowDosageFormAmount > 0)
        {
          customDosageOrder.DosagePerUnit = dosageOrder.DosageLow / lowDosageFormAmount;
        }
      }
      catch (Exception e)
      {
        Logger.Error(e.Message);
        Logger.Error(string.Format("quantity conversion error while constructing custom dosage order for ({0})", dosageOrder.PoeOstrId));
      }

      // Without a quantity unit, the quantity text is cleared even if an amount was read.
      if (dosageOrder.DosageFormAmountUnitLow.Length == 0)
      {
        customDosageOrder.Quantity = string.Empty;
      }

      customDosageOrder.QuantityUnit = dosageOrder.DosageFormAmountUnitLow;
      customDosageOrder.OriginalQuantityUnit = dosageOrder.DosageFormAmountUnitLow;

      // check missing duration
      try
      {
        // The duration text is written even when DurationLow is 0, giving 0. A larger high end
        // keeps its fraction unless it is a whole number.
        customDosageOrder.Duration = dosageOrder.DurationLow.ToString();
        if (dosageOrder.DurationHigh > dosageOrder.DurationLow)
        {
          if ((dosageOrder.DurationHigh % (int)dosageOrder.DurationHigh) == 0)
          {
            customDosageOrder.Duration = string.Format("{0}-{1}", customDosageOrder.Duration, (int)dosageOrder.DurationHigh);
          }
          else
          {
            customDosageOrder.Duration = string.Format("{0}-{1}", customDosageOrder.Duration, dosageOrder.DurationHigh);
          }
        }
      }
      catch (Exception e)
      {
        Logger.Error(e.Message);
        Logger.Error(string.Format("duration conversion error while constructing custom dosage order for ({0})", dosageOrder.PoeOstrId));
      }

      string durationUnit = dosageOrder.DurationUnitHigh.Length > 0
          ? dosageOrder.DurationUnitHigh.ToLower()
          : dosageOrder.DurationUnitLow.ToLower();

      // An empty duration unit falls back to day and clears the duration text. Only hour, day,
      // week and month are accepted, so any other text, including minute, aborts with null.
      if (durationUnit.Trim().Length == 0)
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.DAY;
        customDosageOrder.Duration = string.Empty;
      }
      else if (durationUnit.Contains("hour"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.HOUR;
      }
      else if (durationUnit.Contains("day"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.DAY;
      }
      else if (durationUnit.Contains("week"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.WEEK;
      }
      else if (durationUnit.Contains("month"))
      {
        customDosageOrder.DurationUnit = CustomDosageOrderIntervalUnit.MONTH;
      }
      else
      {
        Logger.Error(string.Format("unsupported duration unit ({0}) encountered while constructing custom dosage order for ({1})", durationUnit, dosageOrder.PoeOstrId));
        return null;
      }

      // The high value is used whenever it is positive, even when it is lower than the low value.
      double frequency = dosageOrder.FrequencyHigh > 0 ? dosageOrder.FrequencyHigh : dosageOrder.FrequencyLow;
      double interval = dosageOrder.IntervalHigh > 0 ? dosageOrder.IntervalHigh : dosageOrder.IntervalLow;
      if (frequency > 0 || interval > 0)
      {
        // Uses the same mode rule as the other builder: an interval with at most one dose per unit
        // is written as a spacing, otherwise as a count. The low end is always written, even when
        // it is 0, and is cast to int.
        if (interval > 0 && frequency <= 1)
        {
          customDosageOrder.IntervalType = Interval.Interval;

          StringBuilder intervalString = new StringBuilder();

          intervalString.Append((int)dosageOrder.IntervalLow);

          if (dosageOrder.IntervalHigh > dosageOrder.IntervalLow)
          {
            intervalString.AppendFormat("-{0}", (int)dosageOrder.IntervalHigh);
          }

          customDosageOrder.Interval = intervalString.ToString();
        }
        else
        {
          customDosageOrder.IntervalType = Interval.Frequency;

          StringBuilder frequencyString = new StringBuilder();

          frequencyString.Append((int)dosageOrder.FrequencyLow);

          if (dosageOrder.FrequencyHigh > dosageOrder.FrequencyLow)
          {
            frequencyString.AppendFormat("-{0}", (int)dosageOrder.FrequencyHigh);
          }

          customDosageOrder.Interval = frequencyString.ToString();
        }

        string intervalUnit = dosageOrder.IntervalUnitHigh.Length > 0
            ? dosageOrder.IntervalUnitHigh.ToLower()
            : dosageOrder.IntervalUnitLow.ToLower();

        // An empty interval unit defaults to day and clears Interval. The accepted units are again
        // hour, day, week and month.
        if (intervalUnit.Trim().Length == 0)
        {
            customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.DAY;
            customDosageOrder.Interval = string.Empty;
        }
        else if (intervalUnit.Contains("hour"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.HOUR;
        }
        else if (intervalUnit.Contains("day"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.DAY;
        }
        else if (intervalUnit.Contains("week"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.WEEK;
        }
        else if (intervalUnit.Contains("month"))
        {
          customDosageOrder.IntervalUnit = CustomDosageOrderIntervalUnit.MONTH;
        }
        else
        {
          Logger.Error(string.Format("unsupported interval unit ({0}) encountered while constructing custom dosage order for ({1})", intervalUnit, dosageOrder.PoeOstrId));
          return null;
        }
      }

      return customDosageOrder;
    }

    /// <summary>
    /// Calculate dosage using the specified custom dosage order.
    /// </summary>
    /// <param name="customDosageOrder">The custom dosage order to use.</param>
    /// <returns>Custom dosage order with calculated dosage.</returns>
    private static GalraNo.Contract.MedicationMaster.CustomDosageOrder CalculateDosage(GalraNo.Contract.MedicationMaster.CustomDosageOrder customDosageOrder)
    {
      // If the user picked a unit other than the one the order came with, DosagePerUnit no longer
      // applies and the dosage is reset to 0. An empty OriginalQuantityUnit skips this check.
      if (customDosageOrder.OriginalQuantityUnit != string.Empty && customDosageOrder.QuantityUnit.Trim().ToLower() != customDosageOrder.OriginalQuantityUnit.Trim().ToLower())
      {
        customDosageOrder.Dosage = 0;
      }
      else
      {
        try
        {
          // The dosage is the first parsed quantity value times DosagePerUnit, so quantity 2 at
          // 250 per unit gives 500. Any parse error gives 0 instead of throwing.
          double q = 0, v = 0;
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Quantity, ref q, ref v);
          customDosageOrder.Dosage = q * customDosageOrder.DosagePerUnit;
        }
        catch
        {
          customDosageOrder.Dosage = 0;
        }
      }

      return customDosageOrder;
    }

    /// <summary>
    /// Validate custom dosage order.
    /// </summary>
    /// <param name="customDosageOrder">The custom dosage order to validate.</param>
    /// <returns>The result of the sig validation.</returns>
    private static SigFromCustomDosageOrderResult ValidateCustomDosageOrder(GalraNo.Contract.MedicationMaster.CustomDosageOrder customDosageOrder)
    {
      // Quantity, interval and duration are each parsed only to see whether parsing throws, and
      // the values are discarded. Blank fields are allowed and the interval is parsed as integers.
      // Each failure adds one SIG_ERROR message naming its field, so all three can be reported
      // together.
      List<string> errors = new List<string>();
      SigFromCustomDosageOrderResult result = new SigFromCustomDosageOrderResult { Succeeded = true, Errors = errors, Sig = string.Empty, Dosage = 0 };
      int low = 0, high = 0;
      double lowDosageFormAmount, highDosageFormAmount;
      try
      {
        if (customDosageOrder.Quantity.Trim().Length > 0)
        {
          lowDosageFormAmount = 0;
          highDosageFormAmount = 0;
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Quantity, ref lowDosageFormAmount, ref highDosageFormAmount);
        }
      }
      catch (Exception)
      {
        errors.Add(string.Format(Resources.SIG_ERROR, customDosageOrder.Quantity.Trim(), "Quantity"));
      }

      try
      {
        if (customDosageOrder.Interval.Trim().Length > 0)
        {
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Interval, ref low, ref high);
        }
      }
      catch (Exception)
      {
        errors.Add(string.Format(Resources.SIG_ERROR, customDosageOrder.Interval.Trim(), "Interval"));
      }

      try
      {
        if (customDosageOrder.Duration.Trim().Length > 0)
        {
          double lowDurationHours, highDurationHours;
          lowDurationHours = 0;
          highDurationHours = 0;
          MedicationMasterDataAccess.ParseHighLowValues(customDosageOrder.Duration, ref lowDurationHours, ref highDurationHours);
        }
      }
      catch (Exception)
      {
        errors.Add(string.Format(Resources.SIG_ERROR, customDosageOrder.Duration.Trim(), "Duration"));
      }

      if (errors.Count() > 0)
      {
        result.Succeeded = false;
      }

      return result;
    }

    /// <summary>
    /// Gets the sig text from the given custom dosage order.
    /// </summary>
    /// <param name="customDosageOrder">The custom dosage order.</param>
    /// <returns>The sig text from the given custom dosage order.</returns>
    private static string GetSigTextFromCustomDosageOrder(GalraNo.Contract.MedicationMaster.CustomDosageOrder customDosageOrder)
    {
      // Builds text from the admin text, the quantity with its lowercased unit, the by-route
      // phrase, the interval or frequency, the duration and the additional text. Example: Take, 1
      // Tablet, Oral, interval 8 in HOUR and duration 10 in DAY give Take 1 tablet by oral route
      // every 8 hours for 10 days.
      StringBuilder sig = new StringBuilder();

      if (customDosageOrder.Admin.Length > 0)
      {
        sig.Append(customDosageOrder.Admin);
      }

      if (customDosageOrder.Quantity.Trim().Length > 0)
      {
        string quant = string.Format("{0} {1}", customDosageOrder.Quantity.Trim(), customDosageOrder.QuantityUnit.ToLower());
        sig.Append(string.Format(" {0}", quant));
      }

      if (customDosageOrder.Route.Length > 0)
      {
        sig.Append(string.Format(" by {0} route", customDosageOrder.Route.ToLower()));
      }

      if (customDosageOrder.Interval.Trim() != string.Empty)
      {
        if (customDosageOrder.IntervalType == Interval.Frequency)
        {
          // The frequency phrase uses the lowercased enum name, as in 3 times per day.
          sig.Append(string.Format(" {0} times per {1}", customDosageOrder.Interval.Trim(), customDosageOrder.IntervalUnit.ToString().ToLower()));
        }

        if (customDosageOrder.IntervalType == Interval.Interval)
        {
          // Only a one-character interval is checked for 1, which gives every hour. Longer texts
          // such as 12 or 1-2 are always written in plural form.
          if (customDosageOrder.Interval.Trim().Length == 1)
          {
            int inter = Convert.ToInt32(customDosageOrder.Interval.Trim());
            if (inter == 1)
            {
              sig.Append(string.Format(" every {0}", customDosageOrder.IntervalUnit.ToString().ToLower()));
            }
            else
            {
              string intervalUnit = string.Format("{0}s", customDosageOrder.IntervalUnit.ToString().ToLower());

              sig.Append(string.Format(" every {0} {1}", customDosageOrder.Interval.Trim(), intervalUnit));
            }
          }
          else
          {
            string intervalUnit = string.Format("{0}s", customDosageOrder.IntervalUnit.ToString().ToLower());

            sig.Append(string.Format(" every {0} {1}", customDosageOrder.Interval.Trim(), intervalUnit));
          }
        }
      }

      if (customDosageOrder.Duration.Trim().Length > 0)
      {
        // The duration unit always gets an s appended, whatever the duration value.
        string durationUnit = string.Format("{0}s", customDosageOrder.DurationUnit.ToString().ToLower());
        sig.Append(string.Format(" for {0} {1}", customDosageOrder.Duration, durationUnit));
      }

      if (customDosageOrder.AdditionalText.Trim().Length > 0)
      {
        sig.Append(string.Format(" {0}", customDosageOrder.AdditionalText.Trim()));
      }

      return sig.ToString();
    }
  }
}
