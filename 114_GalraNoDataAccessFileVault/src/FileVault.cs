/*
 * Serves a file straight from the local file system. Retrieve treats the request's FileName as a
 * path, checks that it exists, and returns an NGFileInfo that holds an open read stream and the
 * file's length on disk. When a WCF operation is running, the stream is disposed once that
 * operation completes. Store is not supported.
 */
using GalraNo.Contract.Vault;
using RenvoVo.Server;
using System;
using System.IO;
using System.ServiceModel;

namespace GalraNo.DataAccess.FileVault
{
    [IxlaTra()]
    [InProcServiceBehavior()]
    public class FileVault : InProcServiceBase, IVault
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Store(NGFileInfo request)
        {
            throw new System.NotSupportedException();
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public NGFileInfo Retrieve(FileRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("FileRequest object is NULL");
            }

            GalraNo.Core.Logging.Logger.Trace("NGFileInfo.Retrieve() is trying to retrieve file: " + request.FileName);

            var fileName = request.FileName;
            // A missing file is traced and then reported as FileNotFoundException before any
            // stream is opened.
            if (!File.Exists(fileName))
            {
                GalraNo.Core.Logging.Logger.Trace("NGFileInfo.Retrieve() cannot find file: " + request.FileName);
                throw new FileNotFoundException("File not found: ", request.FileName);
            }

            FileInfo fileInfo = new FileInfo(fileName);
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            NGFileInfo retval = new NGFileInfo() 
            { 
                FileName = request.FileName, 
                Length = fileInfo.Length, 
                FileByteStream = fileStream 
            };

            OperationContext op = OperationContext.Current;
            // Outside a WCF call there is no OperationContext, so no cleanup is registered and
            // whoever receives the result owns the stream.
            if (op != null)
            {
                op.OperationCompleted += (param0, param1) =>
                {
                    if (retval.FileByteStream != null)
                    {
                        retval.FileByteStream.Dispose();
                    }
                };
            }

            return retval;
        }
    }
}
