/*
 * Contract for a disposable report object that is loaded from a report file with database login
 * details, filtered to one medication and fax result, and then exported to a file on disk.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.DataAccess.Fax.Crystal
{
    public interface IIxlaTraCrystalReport: IDisposable
    {
        string FillReportParameters(String fileName, String DSNName, String databaseName, String userId, String password);
        List<String> SetSelectionClause(string medUniqueId, string enterpriseId, string practiceId, string personId, Guid? faxResultId, bool includeDestinationAddress, int deaLevelForFax);
        void Export(String fileName);
    }
}
