/*
 * Runs a thematic model's selected command or a file transfer, either locally through the
 * workspace's DbManager or remotely through WebApiCommunicator, and reports failures through the
 * returned CmdDelReturn. Most public methods follow the same order: CheckBaseRequirements
 * validates the model and DbManager, and the cancellation source is reset. Then either
 * CheckLocalRequirements executes the command, or CheckWebApiRequirements checks compatibility and
 * permission and serializes the model before the request is sent. A null reply from the
 * communicator, or a reply whose value is an XmlTransferObject, is turned into an error; the
 * latter carries the server's status value.
 */
using Quavoria.Project;

using Quavoria.UP.Base;
using Quavoria.UP.Base.Database;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Database.Models;

using System;
using System.Threading.Tasks;

using Quavoria.UP.Base.Interfaces;

using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Base.LangResources;

namespace Quavoria.UP.Client.WebApi
{
    using Models = Quavoria.UP.Base.Models;

    public static class CommandDelegation
    {
        /// <summary>
        /// Local mode returns whatever CheckLocalRequirements wrote, either the command's result or
        /// an error. Remote mode also checks feature compatibility with the current Web API, on top
        /// of permission and serialization. It then sends the line name, model name and selected
        /// command, passing serializationType, returnType and netFramework through unchanged.
        /// </summary>
        public static async Task<CmdDelReturn> Delegate(bool isLocal, ThematicModel thematicModel, CommonAppWorkspace commonAppWorkspace, SerializationType serializationType = SerializationType.Xml, Type returnType = null, bool netFramework = true)
        {
            var cmdDelReturn = new CmdDelReturn();
            if (!CheckBaseRequirements(commonAppWorkspace, cmdDelReturn, thematicModel)) return cmdDelReturn;

            // Runs only after CheckBaseRequirements, which guarantees DbManager is non-null here.
            commonAppWorkspace.DbManager.CancellationService.ResetCTS();

            if (isLocal)
            {
                // The local result or error is written into cmdDelReturn by
                // CheckLocalRequirements, so its bool result is not needed here.
                await CheckLocalRequirements(commonAppWorkspace, cmdDelReturn, thematicModel);
                return cmdDelReturn;
            }

            if (!CheckWebApiRequirements(commonAppWorkspace, thematicModel, cmdDelReturn, true)) return cmdDelReturn;

            var cmdReturn = await WebApiCommunicator.SendActionRequest(commonAppWorkspace, thematicModel.Line.Name, thematicModel.Name, thematicModel.SelectedCommand, serializationType, returnType, netFramework);
            if (cmdReturn == null)
            {
                cmdReturn = new CmdDelReturn();
                // A null reply becomes an error naming the command that got no answer: the
                // no-answer text followed by the SelectedCommand value.
                cmdReturn.SetError(LangResource.CommandDelegation_NoAnswer + $"{thematicModel.SelectedCommand}");
            }
            else if (cmdReturn.Value != null && cmdReturn.Value.GetType().Name == "XmlTransferObject")
            {
                var xmlTransferObject = cmdReturn.Value as XmlTransferObject;
                var errorMessage = LangResource.CommandDelegation_WebApiRequestFailure + xmlTransferObject.Status.Value;

                cmdReturn.SetError(errorMessage);
            }

            return cmdReturn;
            
        }

        /// <summary>
        /// Sends the initial request without base checks or a cancellation reset. Unlike the other
        /// methods, an error already flagged by the communicator is shown to the user right away,
        /// since SetError without detail text displays nothing.
        /// </summary>
        public static async Task<CmdDelReturn> InitialRequest(CommonAppWorkspace commonAppWorkspace, SerializationType serializationType = SerializationType.Xml, Type returnType = null, string customerReportLogoKey = "", string downloadLocation = "", bool netFramework = true)
        {
            var cmdReturn = await WebApiCommunicator.SendInitialRequest(commonAppWorkspace, serializationType, returnType, customerReportLogoKey, downloadLocation, netFramework);
            if (cmdReturn == null)
            {
                cmdReturn = new CmdDelReturn();
                cmdReturn.SetError(LangResource.CommandDelegation_NoAnswer + "InitialRequest");
            }
            else if (cmdReturn.IsException)
            {
                UiMessage.Display(cmdReturn.ExceptionMessage, cmdReturn.ExceptionMessage, UiMessage.eType.Error);
            }
            else if (cmdReturn.Value != null && cmdReturn.Value.GetType().Name == "XmlTransferObject")
            {
                var xmlTransferObject = cmdReturn.Value as XmlTransferObject;
                var errorMessage = LangResource.CommandDelegation_WebApiRequestFailure + xmlTransferObject.Status.Value;

                cmdReturn.SetError(errorMessage);
            }

            return cmdReturn;
        }

        /// <summary>
        /// Validates pkIdent and the archive target folder after the base checks, so a missing
        /// DbManager or invalid model is reported first. Locally, the command must yield
        /// ArchiveDownloadParameters, which DownloadArchive turns into a file under
        /// DownloadedArchiveLocation. Remotely, only permission and serialization are checked,
        /// without the Web API compatibility check that Delegate makes.
        /// </summary>
        public static async Task<CmdDelReturn> DownloadArchiveFile(bool isLocal, ThematicModel thematicModel, FileDownloadSettings downloadSettings, CommonAppWorkspace commonAppWorkspace, string pkIdent, string line, bool netFramework = true, IProgress<float> progress = null)
        {
            var cmdDelReturn = new CmdDelReturn();
            if (!CheckBaseRequirements(commonAppWorkspace, cmdDelReturn, thematicModel)) return cmdDelReturn;

            commonAppWorkspace.DbManager.CancellationService.ResetCTS();

            if (string.IsNullOrEmpty(pkIdent))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_PkIdentMissing);
                return cmdDelReturn;
            }
            if (string.IsNullOrEmpty(downloadSettings.DownloadedArchiveLocation))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_DownloadFileLocatioNotDefined);
                return cmdDelReturn;
            }

            if (isLocal)
            {
                var localRequirementCheckOK = await CheckLocalRequirements(commonAppWorkspace, cmdDelReturn, thematicModel);
                // A failed local command has already recorded its error in cmdDelReturn.
                if (!localRequirementCheckOK) return cmdDelReturn;
                var archiveDownloadParameters = cmdDelReturn.Value as ArchiveDownloadParameters;
                if(archiveDownloadParameters != null)
                {
                    var archiveResult = DownLoadFileTools.DownloadArchive(archiveDownloadParameters, downloadSettings.DownloadedArchiveLocation);
                    // A null or empty result path counts as failure; on success Value is replaced
                    // by that path string, so callers receive a string rather than the parameters
                    // object.
                    if (string.IsNullOrEmpty(archiveResult))
                    {
                        cmdDelReturn.SetError(LangResource.CommandDelegation_ArchiveDownloadFailed + " " + LangResource.General_MessageLogDetails);
                    }
                    else cmdDelReturn.Value = archiveResult;
                }
                else cmdDelReturn.SetError(LangResource.CommandDelegation_ArchiveDownloadWrongObject + LangResource.General_MessageLogDetails);                
            }
            else
            {
                if (!CheckWebApiRequirements(commonAppWorkspace, thematicModel, cmdDelReturn)) return cmdDelReturn;
                
                // The remote branch returns the communicator's own CmdDelReturn, so the
                // cmdDelReturn created above is discarded on this path.
                var cmdReturn = await WebApiCommunicator.SendArchiveDownloadRequest(downloadSettings, commonAppWorkspace, Models.WebApiCommand.DownloadArchive, pkIdent, line, netFramework, progress);
                if (cmdReturn == null)
                {
                    cmdReturn = new CmdDelReturn();
                    cmdReturn.SetError(LangResource.CommandDelegation_NoAnswer);
                }
                else if (cmdReturn.Value != null && cmdReturn.Value.GetType().Name == "XmlTransferObject")
                {
                    var xmlTransferObject = cmdReturn.Value as XmlTransferObject;
                    var errorMessage = LangResource.CommandDelegation_WebApiRequestFailure + xmlTransferObject.Status.Value;

                    cmdReturn.SetError(errorMessage);
                }
                return cmdReturn;
                
            }
            // Reached only from the local branch.
            return cmdDelReturn;
        }        

        /// <summary>
        /// WAV downloads have no thematic model, so only DbManager is checked. Permission is
        /// verified directly for the given line, with "*" as the model name and DownloadWav as the
        /// command.
        /// </summary>
        public static async Task<CmdDelReturn> DownloadWavFile(FileDownloadSettings downloadSettings, CommonAppWorkspace commonAppWorkspace, string filePath, string line, bool netFramework = true, IProgress<float> progress = null)
        {
            var cmdDelReturn = new CmdDelReturn();
            if (!CheckBaseRequirements(commonAppWorkspace, cmdDelReturn)) return cmdDelReturn;

            commonAppWorkspace.DbManager.CancellationService.ResetCTS();

            if (string.IsNullOrEmpty(filePath))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_FilePathNotDefined);
                return cmdDelReturn;
            }
            if (string.IsNullOrEmpty(downloadSettings.DownloadedWavLocation))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_DownloadFileLocatioNotDefined);
                return cmdDelReturn;
            }
            if (!commonAppWorkspace.PermissionModel.VerifyWebApiRequest(line, "*", Models.WebApiCommand.DownloadWav, commonAppWorkspace.User.GetUserName(), commonAppWorkspace.User.GetUserGroups()))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_NotAuthorized);
                return cmdDelReturn;
            };
            
            var cmdReturn = await WebApiCommunicator.SendWavDownloadRequest(downloadSettings, commonAppWorkspace, line, Models.WebApiCommand.DownloadWav, filePath, netFramework, progress);
            if(cmdReturn == null)
            {
                cmdReturn = new CmdDelReturn();
                cmdReturn.SetError(LangResource.CommandDelegation_NoAnswer);
            }
            else if (cmdReturn.Value != null && cmdReturn.Value.GetType().Name == "XmlTransferObject")
            {
                var xmlTransferObject = cmdReturn.Value as XmlTransferObject;
                var errorMessage = LangResource.CommandDelegation_WebApiRequestFailure + xmlTransferObject.Status.Value;

                cmdReturn.SetError(errorMessage);
            }
            return cmdReturn;
        }

        /// <summary>
        /// Needs only a file path: no base checks, cancellation reset or permission check run
        /// before the upload, and DbInfo is passed as the type expected back.
        /// </summary>
        public static async Task<CmdDelReturn> UploadCustomerLogo(CommonAppWorkspace commonAppWorkspace, string filePath, bool netFramework = true)
        {
            var cmdDelReturn = new CmdDelReturn();            

            if (string.IsNullOrEmpty(filePath))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_FilePathNotDefined);
                return cmdDelReturn;
            }

            var cmdReturn  = await WebApiCommunicator.SendCustomerLogoUploadRequest(commonAppWorkspace, typeof(DbInfo), filePath, netFramework);
            if (cmdReturn == null)
            {
                cmdReturn = new CmdDelReturn();
                cmdReturn.SetError(LangResource.CommandDelegation_NoAnswer);
            }
            else if (cmdReturn.Value != null && cmdReturn.Value.GetType().Name == "XmlTransferObject")
            {
                var xmlTransferObject = cmdReturn.Value as XmlTransferObject;
                var errorMessage = LangResource.CommandDelegation_WebApiRequestFailure + xmlTransferObject.Status.Value;

                cmdReturn.SetError(errorMessage);
            }

            return cmdReturn;
        }

        /// <summary>
        /// IsValid returns a null or empty string for a valid model; any other string becomes the
        /// error message. The model is checked before DbManager, so when both are wrong the model
        /// error is reported. Without a model, only DbManager is checked.
        /// </summary>
        private static bool CheckBaseRequirements(CommonAppWorkspace commonAppWorkspace, CmdDelReturn cmdDelReturn, ThematicModel thematicModel = null)
        {
            if (thematicModel != null)
            {
                var res = thematicModel.IsValid();
                if (!string.IsNullOrEmpty(res))
                {
                    cmdDelReturn.SetError(res);
                    return false;
                }
            }
            
            if (commonAppWorkspace.DbManager == null)
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_DbManagerNotDefined);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the command produced a non-null value, which is left in
        /// cmdDelReturn.Value; on false the error has been recorded in cmdDelReturn.
        /// </summary>
        private static async Task<bool> CheckLocalRequirements(CommonAppWorkspace commonAppWorkspace, CmdDelReturn cmdDelReturn, ThematicModel thematicModel = null)
        {
            // The command set must be selected for the target before the connection string is
            // switched; targets other than ResultDb and ParamDb keep the current connection string.
            commonAppWorkspace.DbManager.SetDbCommandsInstance(thematicModel.Target);
            
            if (thematicModel.Target == QuavoriaDbType.ResultDb)
                commonAppWorkspace.DbManager.ConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString;
            else if (thematicModel.Target == QuavoriaDbType.ParamDb)
                commonAppWorkspace.DbManager.ConnectionString = thematicModel.QueryObjectList.ParamDbConnectionString;

            try
            {
                // An exception from the command becomes an error carrying only its message.
                cmdDelReturn.Value = await thematicModel.ExecuteCommand(commonAppWorkspace.DbManager);
            }
            catch(Exception ex)
            {
                cmdDelReturn.SetError(ex.Message);
                return false; 
            }
            

            // A null result is explained in priority order: a DbManager error first, then a
            // cancellation, otherwise a generic null-result message.
            if (cmdDelReturn.Value == null)
            {
                if (commonAppWorkspace.DbManager.IsException)
                    cmdDelReturn.SetError(commonAppWorkspace.DbManager.ExceptionMessage);
                else if (commonAppWorkspace.DbManager.CancellationService.IsCancelled)
                    cmdDelReturn.SetError(LangResource.WebApiCommunicator_RequestCanceled, UiMessage.eType.Message);
                else
                    cmdDelReturn.SetError(LangResource.CommandDelegation_CmdReturnNull + " " + LangResource.General_MessageLogDetails);
                return false;
            }
            return true;
        }

        /// <summary>
        /// checkCompatibility is true only when called from Delegate. Checks stop at the first
        /// failure: compatibility, then permission for line, model and command for the current user
        /// and groups, then serialization of the model.
        /// </summary>
        private static bool CheckWebApiRequirements(CommonAppWorkspace commonAppWorkspace, ThematicModel thematicModel, CmdDelReturn cmdDelReturn, bool checkCompatibility = false)
        {
            if (checkCompatibility && !Base.ApiVersion.Features.AvailableForCurrentWebApi(thematicModel.ThematicModelType, thematicModel.SelectedCommand))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_CommandIncompatibleWithWebApi);
                return false;
            }
            if (!commonAppWorkspace.PermissionModel.VerifyWebApiRequest(thematicModel.Line.Name, thematicModel.Name, thematicModel.SelectedCommand, commonAppWorkspace.User.GetUserName(), commonAppWorkspace.User.GetUserGroups()))
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_NotAuthorized);
                return false;
            }

            // Overwrites the caller's model InstanceName before the model is serialized.
            thematicModel.InstanceName = "WebApiRequest";

            // With default credentials no password is passed to the context, and for Database
            // persistence the existing context is reused regardless of these arguments.
            if (!thematicModel.Serialize(commonAppWorkspace.CreateObjectSerializerContext
                    (
                        commonAppWorkspace.ApplicationName, 
                        commonAppWorkspace.User.GetUserName(), 
                        commonAppWorkspace.User.UseDefaultCredentials ? null : commonAppWorkspace.User.Password
                    )
                )
            )
            {
                cmdDelReturn.SetError(LangResource.CommandDelegation_SerializationFailure);
                return false;
            }
            return true;
        }
    }
}
