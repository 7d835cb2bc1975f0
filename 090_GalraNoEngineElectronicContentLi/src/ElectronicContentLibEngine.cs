// GalraNo.ECLEngine
// Class ElectronicContentLibEngine

using System;
using System.Linq;
using System.ServiceModel;
using System.IO;
using TXTextControl;
using GalraNo.Contract.ImageProcessor;
using GalraNo.Contract.Vault;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ElectronicContentLib;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.DataAccess.FileVault;
using GalraNo.DataAccess.ECLPatient;


using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Formatter;
using RenvoVo.Server.SessionManagement;
using RenvoVo.Server;
using GalraNo.Core.Logging;

using GalraNo.DataAccess.ProviderApprovalQueue;
using GalraNo.Engine.ImageProcessor;

namespace GalraNo.Engine.ElectronicContentLib
{
    /// <summary>
    /// This class represents a service that is exposed
    /// to our Presentation tier
    /// </summary>
    [IxlaTra, InProcServiceBehavior]
    public class ElectronicContentLibEngine : InProcServiceBase, IElectronicContentLibEngine
    {
        private readonly Session _session;

        public ElectronicContentLibEngine( Session Session )
        {
            _session = Session;
        }

        /// <summary>
        /// Fetches the document, reads two EMR preferences, loads the file into a
        /// ServerTextControl, refuses it if a signature field already exists, then appends a new
        /// signature field and saves over the stored file. Each early exit returns the result with
        /// Successful still false and ErrorMessage set. Only a completed save returns Successful
        /// true. Exceptions from lookups and the save are not caught here and propagate to the
        /// caller.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public AnnotationResult CreateEmrDocumentSignatureAnnotation(Guid signOffProviderId, Guid documentId)
        {
            Logger.Trace("CreateEmrDocumentSignatureAnnotation: Creating document annotation for document_id " + documentId);

            // The result starts as a failure and is only flipped to success after SaveDocument
            // returns, so every early return reports failure.
            var success = new AnnotationResult() { Successful = false };

            NGFileInfo fileInfo;
            // Retrieval goes through the IFileMover service; the using on an "as IDisposable" cast
            // disposes the service only when the implementation is disposable, and a null from the
            // cast is accepted by using.
            var fileMover = this.CreateService<IFileMover>();
            using (fileMover as IDisposable)
            {
                //Retrieve document to add annotation to 
                fileInfo = fileMover.Retrieve(new FetchRequest { repository = DocumentRepository.Document, EntityId = documentId, FrameNbr = 0 });
            }

            var saveAsRtf = false;
            // Archiving is on unless the user's "Archive Doc Copy" preference is exactly "0"; RTF
            // saving is off unless "Save As RTF" is exactly "1", so a missing or other value keeps
            // these defaults.
            var shouldArchive = true;   // default value=true
            using (var pApprovalQueueDataAccess = new ProviderApprovalQueueDataAccess(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString(), Session.TimeZone))
            {
                if (pApprovalQueueDataAccess.GetEmrPref("Save As RTF", Session.UserId) == "1")
                {
                    saveAsRtf = true;
                }
                if (pApprovalQueueDataAccess.GetEmrPref("Archive Doc Copy", Session.UserId) == "0")
                {
                    shouldArchive = false;
                }
            }


            using (var txText = new ServerTextControl())
            {
                StreamType sType;

                bool loadComplete;
                // HED content can only be annotated after conversion to RTF, so HED documents are
                // rejected unless the user saves as RTF.
                if (fileInfo.BinaryType == FileFormat.HED)
                {
                    if (!saveAsRtf)
                    {
                        Logger.Trace("CreateEmrDocumentSignatureAnnotation: Save as RTF not set, and it's an HED document");
                        success.ErrorMessage = Resource.DocAnnotationErrorSaveAsRTF;
                        return success;
                    }
                    try
                    {
                        var convertInfo1 = new EHRDocumentPageConversionInfo() { InputFileStream = fileInfo.FileByteStream, InputFileFormat = FileFormat.HED };
                        var imgProcessor = new GalraNo.Engine.ImageProcessor.ImageProcessor();
                        // Produces RTF bytes in hedStreamOutput.OutputStream, which becomes the
                        // input of the second conversion step.
                        var hedStreamOutput = imgProcessor.ConvertDocumentPageToRTF(convertInfo1); // bytes of HED converted to RTF
                        // convertInfo1.InputFileStream and fileInfo.FileByteStream are the same
                        // stream object, so both blocks close the retrieved stream once conversion
                        // no longer needs it.
                        if (convertInfo1.InputFileStream != null)
                        {
                            convertInfo1.InputFileStream.Close();
                            convertInfo1.InputFileStream.Dispose();
                        }
                        if (fileInfo.FileByteStream != null)
                        {
                            fileInfo.FileByteStream.Close();
                            fileInfo.FileByteStream.Dispose();
                        }

                        var convertInfo2 = new EHRDocumentPageConversionInfo() { InputFileStream = hedStreamOutput.OutputStream, InputFileFormat = FileFormat.RTFText };
                        // The RTF bytes go to a temporary file because OpenDocument loads from a
                        // path. The file is deleted right after loading because the text control
                        // then holds the content, and the later save writes to fileInfo.FileName,
                        // not to this path.
                        var rtfPath = imgProcessor.GetTempFilePath(convertInfo2);
                        loadComplete = OpenDocument(rtfPath, FileFormat.RTFText, txText, out sType);
                        if (File.Exists(rtfPath))
                        {
                            File.Delete(rtfPath);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure while converting, writing the temp file or loading ends the
                        // call with the exception message appended to the error text.
                        Logger.Trace("CreateEmrDocumentSignatureAnnotation: Exception opening HED as RTF. Message:" + e.Message );
                        success.ErrorMessage = Resource.DocAnnotationErrorHEDToRTF + e.Message;
                        return success;
                    }
                }
                else
                {
                    // Non-HED files are loaded from fileInfo.FileName. The retrieved stream is not
                    // read, only closed.
                    loadComplete = OpenDocument(fileInfo.FileName, fileInfo.BinaryType, txText, out sType);
                    if (fileInfo.FileByteStream != null)
                    {
                        fileInfo.FileByteStream.Close();
                        fileInfo.FileByteStream.Dispose();
                    }
                }

                // False when the format is not RTF, Word, DCX or Txt, or when both the typed load
                // and every fallback load failed.
                if (!loadComplete)
                {
                    success.ErrorMessage = Resource.DocAnnotationErrorBadFormat;
                    Logger.Trace("CreateEmrDocumentSignatureAnnotation: Unrecognized format '" + Enum.GetName(typeof(FileFormat), fileInfo.BinaryType) + "' for this file.");
                    return success;
                }

                // A document counts as signed when any application field has a second parameter
                // that reads SIGNATURE or ESIGNATURE once quotes are stripped. Fields made by
                // CreateSignatureField carry "\"SIGNATURE\"" at index 1, so a document annotated
                // here is refused on a second call.
                var alreadySigned = (from appField in txText.ApplicationFields.Cast<Object>().Where(control => control.GetType() == typeof(ApplicationField)).Select(control => (ApplicationField) control)
                                     where appField.Parameters.Length > 1 && appField.Parameters[1] != null && (RemoveQuotes(appField.Parameters[1]) == "SIGNATURE" || RemoveQuotes(appField.Parameters[1]) == "ESIGNATURE")
                                     select (appField)).Any();

                if (alreadySigned)
                {
                    success.ErrorMessage = Resource.DocAnnotationErrorAlreadySigned;
                    return success;
                }

                string serverdatetime;
                using (var dataAccess = new ECLPatientDataAccess(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString(), Session.TimeZone))
                {
                    // The timestamp comes from the database server rather than the local clock.
                    serverdatetime = dataAccess.GetServerDateTime();
                }

                // Single throws if the provider id, or below the current user id, is absent from
                // the cached list or appears more than once.
                var signingProvider = ListCache.Lists.Providers.Where(p => p.ProviderId == signOffProviderId).Single();
                var signingProviderName = Formatter.ToFullName(signingProvider.LastName, signingProvider.FirstName, signingProvider.MiddleName);
                var curUser = ListCache.Lists.Users.Where(u => u.UserId == Session.UserId).Single();
                var curUserName = Formatter.ToFullName(curUser.FirstName, curUser.LastName, curUser.MiddleInitial);
                // For example, with the user's formatted name and the server time, the text is the
                // ProviderSignature resource filled with the name, a space, then the time.
                var sigText = string.Format(Resource.ProviderSignature, curUserName) + " " + serverdatetime;
                // The comparison builds the user's name in last, first, middle order, the same
                // order as the provider's name. "On behalf of" is appended only when the two
                // differ, ignoring case.
                if (String.Compare(signingProviderName, Formatter.ToFullName(curUser.LastName, curUser.FirstName, curUser.MiddleInitial), StringComparison.OrdinalIgnoreCase) != 0)
                {
                    sigText += " " + string.Format(Resource.OnBehalfOfSignature, signingProviderName);
                }

                // Collapses the selection to the end of the text and inserts a line break, so the
                // field added next starts on its own line.
                txText.Select(txText.TextChars.Count, 0);
                txText.Selection.Text = "\r\n";
                var sigField = CreateSignatureField(sigText);
                txText.ApplicationFields.Add((ApplicationField)sigField);

                // Saves over the file the document was loaded from, passing whether the original
                // was HED so SaveDocument can decide the output format.
                SaveDocument(sType, txText, fileInfo.FileName, saveAsRtf, shouldArchive, documentId, fileInfo.BinaryType == FileFormat.HED);

                Logger.Trace("CreateEmrDocumentSignatureAnnotation: Successfully saved annotation ('" + sigText + "')");
            }

            success.Successful = true;
            return success;
        }


        /// <summary>
        /// Writes the conversion input stream to a new temp file and confirms it exists, throwing
        /// ApplicationException if not.
        /// </summary>
        private string GetTempFilePath(EHRDocumentPageConversionInfo convertInfo)
        {
            Logger.Trace("ConvertDocumentPageToImage using Aspose: Format = " + convertInfo.InputFileFormat);

            var tempPath = CreateTempFile(convertInfo.InputFileStream);

            if (!File.Exists(tempPath))
            {
                Logger.Error("The temp file " + tempPath + " is missing");
                throw new ApplicationException("The temp file " + tempPath + " is missing");
            }

            return tempPath;
        }

        /// <summary>
        /// Copies the stream from its current position into a new GUID-named file under
        /// BaseDirectory\TempFiles, creating that folder if needed. CreateNew fails rather than
        /// overwriting an existing file. Any failure is logged and rethrown as a FaultException
        /// carrying the full exception text. The caller owns the file and must delete it.
        /// </summary>
        private string CreateTempFile(Stream fileStream)
        {
            var root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
            var filePath = Path.Combine(root, Guid.NewGuid().ToString());
            try
            {
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }

                using (var newFile = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
                {
                    var buffer = new byte[4096];
                    int summ;
                    while (true)
                    {
                        // Read may return fewer than 4096 bytes, so only the count returned is
                        // written; a return of 0 marks the end of the stream.
                        summ = fileStream.Read(buffer, 0, 4096);
                        if (summ == 0)
                            break;
                        newFile.Write(buffer, 0, summ);
                    }
                    newFile.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Error("CreateTempFile - failed to write temporary file '" + filePath + "' for conversion, error:", e.Message);
                throw new FaultException(e.ToString());
            }
            return filePath;
        }

        /// <summary>
        /// Runs three steps in order: optionally archive the unmodified file, pick the output
        /// stream type and record a format change, then overwrite the file with the annotated
        /// content.
        /// </summary>
        private void SaveDocument(StreamType sType, ServerTextControl txText, String filePath, Boolean saveAsRtf, Boolean archive, Guid documentId, Boolean originalIsHighEdit)
        {
            if (archive)  // Archive by default
            {
                // NOTE: the ArchivePreviousDocument() method requires that the guts of the incoming file-array remain completely unmodified.
                //   That's not possible if we go through the ImageProcessor class, so this is done before we save the annotated file to disk.
                byte[] bytes = File.ReadAllBytes(filePath);
                using (var dataAccess = new ProviderApprovalQueueDataAccess(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString(), Session.TimeZone))
                {
                    dataAccess.ArchivePreviousDocument(documentId, bytes);
                }
            }

            // Text files (PlainAnsiText) are always saved as RTF and their stored format updated;
            // Word and DOCX files only when saveAsRtf is set. RTF files keep their type without a
            // database update. HED originals reach this point only when saveAsRtf is true, so they
            // are always recorded as RTF.
            if (originalIsHighEdit || (sType != StreamType.RichTextFormat)) //if the original file is NOT texteditable
            {
                //Determine whether to save as RTF (for text-editable file formats)
                if (saveAsRtf || (sType == StreamType.PlainAnsiText))
                {
                    sType = StreamType.RichTextFormat;

                    using (var dataAccess = new ProviderApprovalQueueDataAccess(Session.EnterpriseId, Session.PracticeId, Session.UserId.ToString(), Session.TimeZone))
                    {
                        dataAccess.UpdateDocumentFormat(documentId, "RTF");
                    }
                }
            }

            // The save grants authoring, field editing, content extraction, assembly, editing and
            // printing permissions on the written file.
            var save = new SaveSettings();
            save.DocumentAccessPermissions = DocumentAccessPermissions.AllowAuthoring | DocumentAccessPermissions.AllowAuthoringFields |
                                   DocumentAccessPermissions.AllowContentAccessibility | DocumentAccessPermissions.AllowDocumentAssembly |
                                   DocumentAccessPermissions.AllowExtractContents | DocumentAccessPermissions.AllowGeneralEditing |
                                   DocumentAccessPermissions.AllowHighLevelPrinting | DocumentAccessPermissions.AllowLowLevelPrinting;

            txText.Save(filePath, sType, save);
        }

        /// <summary>
        /// Maps the stored format to a TX Text Control stream type. HED and every unlisted format
        /// return false before the control is touched. Loading uses the Mixed application field
        /// format so existing fields, including signature fields, are read. If the typed load
        /// throws, OpenDocument2 is tried. sType keeps the mapped type even when a fallback loads
        /// the file, and SaveDocument later saves with that type.
        /// </summary>
        private static Boolean OpenDocument(String filePath, FileFormat ngFormat, ServerTextControl txText, out StreamType sType)
        {
            //Determine if this file is likely text editable
            sType = StreamType.AllFormats;
            // NOTE: this switch block has been simplified since 6.3/6.4. 
            //       The boolean value "isTextEditable" has been removed since we're now using AllFormats instead of just text-editables.
            switch (ngFormat)
            {
                case FileFormat.RTFText:
                    sType = StreamType.RichTextFormat;
                    break;
                case FileFormat.WordObj:
                    sType = StreamType.MSWord;
                    break;
                case FileFormat.DCX:
                    sType = StreamType.MSWordDocX;
                    break;
                case FileFormat.Txt:
                    sType = StreamType.PlainAnsiText;
                    break;
                case FileFormat.HED:
                    return false;
                default:
                    return false;
            }

            //Initialize for load
            txText.Create();
            var loaded = true;

            var load = new LoadSettings();
            load.ApplicationFieldFormat = ApplicationFieldFormat.Mixed;

            try
            {
                txText.Load(filePath, sType, load);
            }
            catch (Exception)
            {
                //Failed to load so try the fallback loading method
                loaded = OpenDocument2(filePath, load, txText);
            }

            //Return if failed to load
            if (!loaded) return false;
            return true;
        }

        /// <summary>
        /// Tries Word, DOCX, RTF and unformatted text in that order and stops at the first load
        /// that does not throw. Returns false only if all four throw. For example, a file that
        /// fails as Word but loads as DOCX returns true after the second attempt.
        /// </summary>
        private static Boolean OpenDocument2(String filePath, LoadSettings loadSettings, ServerTextControl txText)
        {
            var successfulLoad = false;
            var fileFormats = new[] { "Doc", "DocX", "Rtf", "Asc" };

            foreach (var fmt in fileFormats)
            {
                try
                {
                    switch (fmt)
                    {
                        case "Doc":
                            txText.Load(filePath, StreamType.MSWord);
                            break;
                        case "DocX":
                            txText.Load(filePath, StreamType.MSWordDocX);
                            break;
                        case "Rtf":
                            txText.Load(filePath, StreamType.RichTextFormat);
                            break;
                        case "Asc":
                            txText.Load(filePath, StreamType.UnformattedText);
                            break;
                    }
                    successfulLoad = true;
                }
                catch (Exception)
                {
                    successfulLoad = false;
                    continue;
                }
                //Successful at loading the file so break out of this perpetual loop
                break;
            }
            return successfulLoad;
        }

        /// <summary>
        /// Strips one pair of double quotes only when the value is longer than one character and
        /// both ends are quotes: "\"SIGNATURE\"" becomes SIGNATURE, while a lone quote character is
        /// returned unchanged.
        /// </summary>
        private static string RemoveQuotes(string value)
        {
            int len = value.Length;
            if (len > 1 && value[0] == '"' && value[len - 1] == '"')
                return value.Substring(1, len - 2);

            return value;
        }

        /// <summary>
        /// Builds a REF application field that displays the signature text. Its parameters are
        /// NG_MACRO, SIGNATURE and a new GUID, and the loop quotes every parameter after the first,
        /// giving NG_MACRO, "SIGNATURE", "&lt;guid&gt;". That quoted second parameter is what the
        /// already-signed check in CreateEmrDocumentSignatureAnnotation matches. Creation errors
        /// are wrapped in a new Exception.
        /// </summary>
        private static TextField CreateSignatureField(String text)
        {
            try
            {
                var fieldParams = new[] {"NG_MACRO", "SIGNATURE", Guid.NewGuid().ToString()};
                for (var i = 1; i < fieldParams.Length; i++)
                    fieldParams[i] = String.Format("\"{0}\"", fieldParams[i]);

                TextField txtField = new ApplicationField(ApplicationFieldFormat.Mixed, "REF", text, fieldParams) { Name = String.Empty };
                return txtField;
            }
            catch (Exception ex)
            {
                throw new Exception("NGTXTextField: CreateGalraNoField() - Could not create GalraNo defined field.", ex);
            }
        }

        /// <summary>
        /// Nothing to release; the resources used by the engine are disposed inside the method's
        /// using blocks.
        /// </summary>
        public void Dispose()
        {
            
        }
    
    }
}
