/*
 * Retrieves a stored file from a database table rather than from disk. Retrieve maps the request's
 * repository to a table and passes it, with the entity id and DSN, to EHRDBRetrieve. EHRDBRetrieve
 * picks a connection, streams the binarydata column of the matching row into a uniquely named file
 * under the application's TempFiles folder, and returns that file opened for reading. The open
 * stream and the temp file outlive the call: a handler on the current WCF operation closes the
 * stream and deletes the file once the operation completes. Store is not supported.
 */
using GalraNo.Contract.Vault;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.ServiceModel;

namespace GalraNo.DataAccess.FileVault
{
    [IxlaTra()]
    [InProcServiceBehavior()]
    public class DBVault : InProcServiceBase, IVault
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Store(NGFileInfo request)
        {
            throw new NotSupportedException();
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public NGFileInfo Retrieve(FileRequest request)
        {
            string tableName;
            string tableIdColumn;
            NGFileInfo fileInfo = null;
            // The listed repositories differ only in table name, and every table is keyed by
            // binaryid. A repository not listed matches no case, so fileInfo stays null and null
            // is returned.
            switch (request.Repository)
            {
                case DocumentRepository.Img:
                    {
                        tableName = "binarydatadoc";
                        tableIdColumn = "binaryid";
                        fileInfo = this.EHRDBRetrieve(tableName, tableIdColumn, request.EntityId.ToString(), request.Dsn);
                        // EHRDBRetrieve sets no file name, so the caller's name is copied onto the
                        // result.
                        fileInfo.FileName = request.FileName;
                        break;
                    }

                case DocumentRepository.Picture:
                    {
                        tableName = "binarydataimg";
                        tableIdColumn = "binaryid";
                        fileInfo = this.EHRDBRetrieve(tableName, tableIdColumn, request.EntityId.ToString(), request.Dsn);
                        fileInfo.FileName = request.FileName;
                        break;
                    }

                case DocumentRepository.Audio:
                    {
                        tableName = "binarydataaudio";
                        tableIdColumn = "binaryid";
                        fileInfo = this.EHRDBRetrieve(tableName, tableIdColumn, request.EntityId.ToString(), request.Dsn);
                        fileInfo.FileName = request.FileName;
                        break;
                    }

                case DocumentRepository.Notification:
                    {
                        tableName = "binarydatanote";
                        tableIdColumn = "binaryid";
                        fileInfo = this.EHRDBRetrieve(tableName, tableIdColumn, request.EntityId.ToString(), request.Dsn);
                        fileInfo.FileName = request.FileName;
                        break;
                    }

                case DocumentRepository.Email:
                    {
                        tableName = "binarydataemail";
                        tableIdColumn = "binaryid";
                        fileInfo = this.EHRDBRetrieve(tableName, tableIdColumn, request.EntityId.ToString(), request.Dsn);
                        break;
                    }

                case DocumentRepository.Equipment:
                    {
                        tableName = "binarydataequip";
                        tableIdColumn = "binaryid";
                        fileInfo = this.EHRDBRetrieve(tableName, tableIdColumn, request.EntityId.ToString(), request.Dsn);
                        fileInfo.FileName = request.FileName;
                        break;
                    }
            }

            return fileInfo;
        }

        /// <summary>
        /// Reads one row's binary column into a temp file and returns it as an open stream with its
        /// byte count. It throws ApplicationException when no row matches or the data is empty.
        /// tableName and tableIdColumn go into the SQL text as they are, so only the fixed names
        /// from Retrieve are passed here, while fileId is sent as a parameter.
        /// </summary>
        private NGFileInfo EHRDBRetrieve(string tableName, string tableIdColumn, string fileId, string dsn)
        {
            NGFileInfo dbFileInfo = null;
            DatabaseClient client = null;
            string tempFile = "";
            long bytesReturned = 0;

            // Check for and, if necessary, create, the temporary files folder
            string tempFilesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
            // Any failure to create the folder is rethrown as IOException, with the original kept
            // as the inner exception.
            try
            {
                if (!Directory.Exists(tempFilesFolder))
                {
                    Directory.CreateDirectory(tempFilesFolder);
                }
            }
            catch (Exception ex)
            {
                throw new IOException(ex.Message, ex);
            }

            // Get credentials and open a client to the database
            string uid = string.Empty;
            string pwd = string.Empty;
            // With a DSN, the user id and password come from the main connection string and are
            // paired with that DSN. Without one, the main driver and connection string are used
            // directly.
            if (!string.IsNullOrEmpty(dsn))
            {
                var mainSsrs = new SqlConnectionStringBuilder(Settings.MainDbConnectionString);
                uid = mainSsrs.UserID;
                pwd = mainSsrs.Password;
            }

            try
            {
                client = string.IsNullOrEmpty(dsn) ?
                    new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString) :
                    new DatabaseClient(InstanceMgr.ProcessInstance, dsn, uid, pwd);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Unable to open connection to Vault DB. System message: " + ex.Message, ex);
            }

            // Retrieve the binary source data from the database into a temporary file on disk
            try
            {
                // The using disposes the client once the read finishes, before the temp file is
                // reopened.
                using (client)
                {
                    string sSql = string.Empty;
                    sSql = string.Format("SELECT binarydata, binarydescription from {0} where {1} = param_file_id", tableName, tableIdColumn);

                    var parms = new System.Collections.Generic.List<SmartParam>();
                    parms.Add(new SmartParam("param_file_id", fileId));

                    using (var dbCommand = client.CreateDBCommand(sSql, parms.ToArray()))
                    {
                        // SequentialAccess lets the large column be pulled in pieces through
                        // GetBytes instead of being buffered whole. Columns must then be read in
                        // order, and only column 0 is read.
                        using (IDataReader dr = dbCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                        {
                            if (dr.Read())
                            {
                                long startIndex = 0;
                                int chunkSize = 4096;
                                long bytesRead;
                                var streamBuffer = new byte[chunkSize];

                                // A new GUID gives each call its own temp file, so concurrent
                                // retrievals do not overwrite each other.
                                tempFile = Path.Combine(tempFilesFolder, Guid.NewGuid().ToString());
                                FileStream fileStream = new FileStream(tempFile, FileMode.Create);
                                // Seeding bytesRead with chunkSize makes the loop run at least
                                // once.
                                bytesRead = chunkSize;
                                // The loop stops when a read returns less than a full chunk. For
                                // 10000 bytes the reads return 4096, 4096 and 1808, for a total of
                                // 10000. For exactly 8192 bytes, a third read returns 0 and ends
                                // the loop.
                                while (bytesRead == chunkSize)
                                {
                                    bytesRead = dr.GetBytes(0, startIndex, streamBuffer, 0, chunkSize);
                                    bytesReturned += bytesRead;
                                    fileStream.Write(streamBuffer, 0, (int)bytesRead);
                                    // startIndex is the offset within the field and advances by
                                    // whole chunks, because only the last read can come back
                                    // short.
                                    startIndex += chunkSize;
                                }

                                fileStream.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Unable to read data from DB. System message: " + ex.Message);
            }

            // open the temporary file for reading
            if (tempFile != "" && bytesReturned > 0)
            {
                dbFileInfo = new NGFileInfo();
                // The stream is handed to the caller still open, and the handler registered below
                // closes it.
                dbFileInfo.FileByteStream = new FileStream(tempFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // Length is the byte count summed during the read, not a size taken from the file
                // system.
                dbFileInfo.Length = bytesReturned;
            }
            else
            {
                // No matching row leaves tempFile empty, and an empty field leaves bytesReturned
                // at 0; either case ends here.
                throw new ApplicationException("File data for ID: " + fileId + " not present in database table: " + tableName);
            }

            OperationContext op = OperationContext.Current;
            // The caller reads FileByteStream after this method returns, so closing it and
            // deleting the temp file wait for the WCF OperationCompleted event. A failed delete is
            // swallowed and leaves the file in TempFiles.
            op.OperationCompleted += (param0, param1) =>
            {
                if (dbFileInfo != null && dbFileInfo.FileByteStream != null)
                {
                    dbFileInfo.FileByteStream.Close();
                    dbFileInfo.FileByteStream.Dispose();
                }

                if (File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {
                    }
                }
            };

            if (dbFileInfo != null)
            {
                return dbFileInfo;
            }
            else
            {
                throw new ApplicationException("Error retriving file ID: " + fileId + " from database table: " + tableName);
            }
        }
    }
}
