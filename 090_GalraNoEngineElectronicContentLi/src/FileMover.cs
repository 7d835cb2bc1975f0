/*
 * Resolves a fetch request to a stored file and its format. LocateFile chooses a data-access class
 * by repository and returns the file's storage type, location and format code. Retrieve turns that
 * into a FileRequest, reads the file from the database vault or the file vault, then sets
 * BinaryType from the format code or, when the code is null, from the file name. The result is
 * null only when the lookup yields no file property.
 */
using GalraNo.Contract.Vault;
using System;
using System.IO;
using System.ServiceModel;


using RenvoVo.Server.SessionManagement;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using GalraNo.Contract.Mobile.ElectronicContentLib;
using RenvoVo.Server;
using GalraNo.Contract.ImageProcessor;
using GalraNo.Contract.ElectronicContentLib;

using GalraNo.DataAccess.ECLPatient;
using GalraNo.DataAccess.FileVault;

namespace GalraNo.Engine.ElectronicContentLib
{
    [IxlaTra, InProcServiceBehavior]
    public class FileMover : InProcServiceBase, IFileMover
    {
        /// <summary>
        /// Returns null when no file property is found; otherwise returns the vault's result with
        /// BinaryType overwritten according to the rules below.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public NGFileInfo Retrieve(FetchRequest request)
        {
            NGFileInfo fileInfo = null;
            var fileProperty = LocateFile(request);

            // LocateFile returns an empty FileProperty for repositories it does not handle, so
            // null here comes only from a data-access lookup that found nothing.
            if (fileProperty == null)
            {
                return null;
            }
            
            //Set FileInfo struct values for file retrieval
            var fileRequest = new FileRequest()
            {
                Dsn = fileProperty.Dsn,
                Repository = request.repository,
                EntityId = request.EntityId                    
            };
            
            //Set filename based on File Property
            if (fileProperty.StorageType == StorageType.FIleVault)
            {
                // File-vault paths join Location, SubLocation and FileName, for example
                // "D:\vault", "docs" and "a.rtf" give "D:\vault\docs\a.rtf". Other storage types
                // use FileName as stored.
                fileRequest.FileName = Path.Combine(fileProperty.Location, fileProperty.SubLocation);
                fileRequest.FileName = Path.Combine(fileRequest.FileName, fileProperty.FileName);
            }
            else
            {
                fileRequest.FileName = fileProperty.FileName;
            }

            //Get the document from the File Vault
            if (fileProperty.StorageType == StorageType.VaultDB)
            {
                // Only VaultDB reads from the database vault; every other storage type, FIleVault
                // included, is read through FileVault.
                using (var dbVault = new DBVault())
                {
                    fileInfo = dbVault.Retrieve(fileRequest);
                }
            }
            else
            {
                using (var vault = new FileVault())
                {
                    fileInfo = vault.Retrieve(fileRequest);
                }
            }
            
            //Determine the format of the retrieved file (will set fileInfo.BinaryType)
            if (fileProperty.FileFormat != null)
            {
                // The format code is uppercased before each comparison, so "rtf" and "RTF" both
                // map to RTFText. WRD and DOC both map to WordObj, and ASC maps to Txt. Any
                // unrecognized code becomes NGProprietary, which OpenDocument in the engine
                // refuses to load.
                if (fileProperty.FileFormat.ToUpper().Equals("WRD") || fileProperty.FileFormat.ToUpper().Equals("DOC"))
                {
                    fileInfo.BinaryType = FileFormat.WordObj;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("JP2"))
                {
                    fileInfo.BinaryType = FileFormat.JPEG2000;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("HED"))
                {
                    fileInfo.BinaryType = FileFormat.HED;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("RTF"))
                {
                    fileInfo.BinaryType = FileFormat.RTFText;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("PDF"))
                {
                    fileInfo.BinaryType = FileFormat.PDF;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("TIF"))
                {
                    fileInfo.BinaryType = FileFormat.TIF;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("PCX"))
                {
                    fileInfo.BinaryType = FileFormat.PCX;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("ASC"))
                {
                    fileInfo.BinaryType = FileFormat.Txt;
                }
                else if (fileProperty.FileFormat.ToUpper().Equals("DCX"))
                {
                    fileInfo.BinaryType = FileFormat.DCX;
                }
                else
                {
                    fileInfo.BinaryType = FileFormat.NGProprietary;
                }
            }
            else
            {
                //Need to account for files with the .jp2 extension.
                fileInfo.BinaryType = FileFormat.NGProprietary;

                // With no format code, the name is searched anywhere for an extension. The ".jp2"
                // test is case-sensitive, while the PDF test uppercases the name first, so
                // "scan.pdf" and "scan.PDF" both map to PDF. Everything else stays NGProprietary.
                if (fileInfo.FileName.Contains(".jp2"))
                {
                    fileInfo.BinaryType = FileFormat.JPEG2000;
                }
                else if (fileInfo.FileName.ToUpper().Contains(".PDF"))
                {
                    fileInfo.BinaryType = FileFormat.PDF;
                }
            }
         
            return fileInfo;
        }



        /// <summary>
        /// Chooses the lookup by repository: DocImages by entity id and frame number, Document and
        /// ImageMgr by entity id alone. Any other repository returns a new, empty FileProperty
        /// rather than null.
        /// </summary>
        private FileProperty LocateFile(FetchRequest request)
        {
            FileProperty fileInfo = new FileProperty();
            
            switch (request.repository)
            {
                //ECLPatient DocImages will always have a value of zero 
                case(DocumentRepository.DocImages):
                    using (var daPatient = new ECLPatientDataAccess())
                    {
                        fileInfo = daPatient.GetPage(request.EntityId, request.FrameNbr);
                    }
                    break;
                //EHR TIU Document are stored in the DocumentId column in the database
                case(DocumentRepository.Document):
                    using (var daDocument = new EHRDocumentDataAccess())
                    {
                        fileInfo = daDocument.GetEHRDocument(request.EntityId);
                    }
                    break;
                //EHR Images do not have a FrameNbr value 
                case(DocumentRepository.ImageMgr):
                    using (var daEhrImg = new EHRImageDataAccess())
                    {
                        fileInfo = daEhrImg.GetEHRImage(request.EntityId);
                    }
                    break;
            }

            return fileInfo;
        }
    }
}
