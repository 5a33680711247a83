/*
 * Checks whether a session being imported agrees with a saved session, first on segmenter
 * algorithm and parameter values and then on preprocess steps, logging the reason for each
 * rejection. It also swaps the current project's paired capture metadata for the copy read from
 * the database, and runs a file import from an open dialog through parsing into an import format
 * window. VerifySessionParameters reduces every check to one yes/no result. ImportFromDai asks
 * LabelExplorerSupport whether changes are allowed before anything else, and the class holds one
 * static ImportModel.
 */
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Cloud.StepManagement;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models;
using DataStudio.Models.Import;
using DataStudio.Views.Import;
using Microsoft.Win32;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DataStudio.Properties;
using Session = DataStudio.BusinessAccess.Session;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
        /// <summary>
        /// Runs two independent stages, each only when either side has a non-empty string for it:
        /// segmenter parameters, then preprocess steps. A stage whose strings are both empty passes
        /// untouched, and true is returned only when every stage that runs finds no difference.
        /// </summary>
        private static bool VerifySessionParameters(ImportSession importSession, Session existingSession)
        {
            //Verify session parameters
            if (!string.IsNullOrEmpty(importSession.SessionParameters) || !string.IsNullOrEmpty(existingSession.Parameters))
            {
                SegmenterInputDao importSessionParametersDao;
                SegmenterInputDao existingSessionParametersDao;

                // A JSON parse failure of the imported parameters, or an exception while reading
                // the saved ones, is logged as a mismatch and rejects the import instead of
                // propagating.
                try
                {
                    importSessionParametersDao = JsonConvert.DeserializeObject<SegmenterInputDao>(importSession.SessionParameters);
                    existingSessionParametersDao = existingSession.SegmenterInputDao;
                }
                catch (Exception)
                {
                    LogManager.Error(Resources.LogTagImport + " Session parameters do not match with server");
                    return false;
                }

                //Validate algorithm
                if (importSessionParametersDao.Uuid != existingSessionParametersDao.Uuid ||
                    importSessionParametersDao.Type != existingSessionParametersDao.Type)
                {
                    LogManager.Error(Resources.LogTagImport + " Segmenter algorithm does not match with server");
                    return false;
                }

                //Validate number, type and value of parameters
                if (importSessionParametersDao.Inputs.Count != existingSessionParametersDao.Inputs.Count)
                {
                    // Equal counts are required before the per-key loop, so that loop only needs
                    // to look for imported keys missing from the saved set.
                    LogManager.Error(Resources.LogTagImport + " Session parameter count does not match with server");
                    return false;
                }

                // A mismatch sets this flag and uses continue, which skips the in-loop check
                // below, so the loop moves on to the next key; the flag causes a false return at
                // the next key that matches, or after the loop if the mismatch was on the last
                // key.
                bool paramMismatch = false;
                foreach (var param in importSessionParametersDao.Inputs)
                {
                    var importValue = param.Value;
                    // Imported keys that are not saved reject the import. With equal counts,
                    // this also means no saved key is left unmatched.
                    if (!existingSessionParametersDao.Inputs.ContainsKey(param.Key))
                    {
                        LogManager.Error(
                            $"{Resources.LogTagImport} Session import parameter ({param.Key}) is not a saved parameter");
                        return false;
                    }
                    if (existingSessionParametersDao.Inputs.ContainsKey(param.Key))
                    {
                        var existingValue = existingSessionParametersDao.Inputs[param.Key];
                        // The order of checks decides how a value is compared: anything whose text
                        // parses as a float is compared numerically, so an imported "2" matches a
                        // saved 2.0 because both become 2f. A saved value whose text does not
                        // parse leaves oldFloatVal at 0. Values that do not parse fall through to
                        // the bool, array and string cases in turn.
                        if (float.TryParse(importValue?.ToString(), out float newFloatVal))
                        {
                            float.TryParse(existingValue?.ToString(), out float oldFloatVal);
                            if (newFloatVal != oldFloatVal)
                            {
                                LogManager.Error(
                                    $"{Resources.LogTagImport} Session import parameter ({param.Key} : '{newFloatVal}') does not match saved parameter ({param.Key} : '{existingValue?.ToString()}')");
                                paramMismatch = true;
                                continue;
                            }
                        }
                        else if (importValue is bool boolVal)
                        {
                            // A bool imported value only matches a saved value that is itself a
                            // bool; a saved string such as "True" counts as a mismatch here.
                            if (existingValue is bool oldBoolVal)
                            {
                                if (boolVal != oldBoolVal)
                                {
                                    LogManager.Error(
                                        $"{Resources.LogTagImport} Session import parameter ({param.Key} : '{importValue}') does not match saved parameter ({param.Key} : '{existingValue}')");
                                    paramMismatch = true;
                                    continue;
                                }
                            }
                            else
                            {
                                LogManager.Error(
                                    $"{Resources.LogTagImport} Session import parameter ({param.Key} : '{importValue}') does not match saved parameter ({param.Key} : '{existingValue}')");
                                paramMismatch = true;
                                continue;
                            }
                        }
                        else if (importValue is IEnumerable<object> importArray)
                        {
                            // Arrays are compared as sets through Except in both directions, so
                            // order and repeats are ignored: [1, 2, 2] and [2, 1] match, while [1,
                            // 2] and [1, 3] do not.
                            if (!(existingValue is IEnumerable<object> existingArray))
                            {
                                LogManager.Error(
                                    $"{Resources.LogTagImport} Session import parameter ({param.Key} : '{string.Join(", ", importArray)}') does not match saved parameter");
                                paramMismatch = true;
                                continue;
                            }

                            if (importArray.Except(existingArray).Count() > 0 ||
                                existingArray.Except(importArray).Count() > 0)
                            {
                                LogManager.Error(
                                    $"{Resources.LogTagImport} Session import parameter ({param.Key} : '{string.Join(", ", importArray)}') does not match saved parameter ({param.Key} : '{string.Join(",", existingArray)}')");
                                paramMismatch = true;
                                continue;
                            }
                        }
                        else
                        {
                            // Fallback comparison on text, with null on either side read as an
                            // empty string, so a null saved value and an empty imported string
                            // match.
                            var importStrVal = importValue?.ToString() ?? "";
                            var existingStrVal = existingValue?.ToString() ?? "";
                            if (importStrVal != existingStrVal)
                            {
                                LogManager.Error(
                                    $"{Resources.LogTagImport} Session import parameter ({param.Key} : '{importStrVal}') does not match saved parameter ({param.Key} : '{existingStrVal}')");
                                paramMismatch = true;
                                continue;
                            }
                        }
                    }

                    if (paramMismatch)
                        return false;
                }

                if (paramMismatch)
                    return false;
            }

            // Both preprocess strings are JSON dictionaries of steps keyed by int; a parse failure
            // of either side is logged with its full exception and rejects the import.
            if (!string.IsNullOrEmpty(importSession.Preprocess) || !string.IsNullOrEmpty(existingSession.Preprocess))
            {
                Dictionary<int, PreprocessStep> importPreprocessDict;
                Dictionary<int, PreprocessStep> existingPreprocessDict;
                try
                {
                    importPreprocessDict =
                        JsonConvert.DeserializeObject<Dictionary<int, PreprocessStep>>(importSession.Preprocess);
                    existingPreprocessDict =
                        JsonConvert.DeserializeObject<Dictionary<int, PreprocessStep>>(existingSession.Preprocess);
                }
                catch (Exception e)
                {
                    LogManager.Error(e.ToString());
                    LogManager.Error(Resources.LogTagImport + " Session preprocess steps could not be deserialized");
                    return false;
                }

                // Step counts must agree before individual steps are compared.
                if (importPreprocessDict.Count != existingPreprocessDict.Count)
                {
                    LogManager.Error(Resources.LogTagImport +  " Session preprocess steps do not match with server");
                    return false;
                }

                foreach (var importPreprocessStep in importPreprocessDict)
                {
                    var importpreprocessStepObj = importPreprocessStep.Value;
                    // Steps are compared by key, so the step stored under key 0 in the import is
                    // checked against the step stored under key 0 on the server.
                    if (existingPreprocessDict.ContainsKey(importPreprocessStep.Key))
                    {
                        var existingpreprocessStepObj = existingPreprocessDict[importPreprocessStep.Key];
                        // Steps agree when Name, ActualName and Params.Type are equal and
                        // InputColumns hold the same set of columns; as with array parameters,
                        // order and repeats in the column lists are ignored.
                        if (importpreprocessStepObj.Name != existingpreprocessStepObj.Name ||
                            importpreprocessStepObj.ActualName != existingpreprocessStepObj.ActualName ||
                            importpreprocessStepObj.Params.Type != existingpreprocessStepObj.Params.Type ||
                            importpreprocessStepObj.Params.Inputs.InputColumns.Except(existingpreprocessStepObj
                                .Params.Inputs.InputColumns).Count() > 0 ||
                            existingpreprocessStepObj.Params.Inputs.InputColumns.Except(importpreprocessStepObj
                                .Params.Inputs.InputColumns).Count() > 0)
                        {
                            LogManager.Error(Resources.LogTagImport + " Import preprocess steps do not match server");
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces CurrentProject.PairedCaptureMetadata with the list held in the project's
        /// database entity and returns the list that was in memory before, so the caller keeps the
        /// earlier state. If the entity's list is null nothing is replaced and a new empty list is
        /// returned.
        /// </summary>
        public static List<PairedMetadata> LoadPairedMetadata()
        {
            List<PairedMetadata> previousMetadata = new List<PairedMetadata>();
            List<PairedMetadata> loadedMetadata = DatabaseSupport.GetProjectEntity(ProjectExplorerSupport.Model.CurrentProject).PairedCaptureMetadata;
            if(loadedMetadata != null)
            {
                previousMetadata = ProjectExplorerSupport.Model.CurrentProject.PairedCaptureMetadata;
                ProjectExplorerSupport.Model.CurrentProject.PairedCaptureMetadata = loadedMetadata;
            }

            return previousMetadata;
        }

        public static async Task ImportFromDai()
        {
            // The import stops here, before any dialog opens, when CanMakeChanges does not allow
            // the "import metadata/segments" change.
            bool success = await LabelExplorerSupport.CanMakeChanges("import metadata/segments", true);

            if (!success) { return; }

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Resources.FilterDaiFile
            };
            // ShowDialog returns a nullable bool; only an explicit true continues, and a cancelled
            // dialog ends the method without a message.
            bool? dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                List<ImportFile> parsed = ParseDaiFile(openFileDialog.FileName);
                // ParseDaiFile returns null for an invalid file; the user gets a toast naming the
                // file extension and pointing to the event log for the details.
                if (parsed == null)
                {
                    LogManager.ErrorToast($"'{Resources.ExtensionDai}' file is invalid. See event log for details");
                    return;
                }
                // The parsed list of import files is handed to ImportFormatWindow, shown as a
                // child window that fills the whole current main window.
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                    new ImportFormatWindow(parsed), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
        }

        /// <summary>
        /// One ImportModel instance is shared by all callers of ImportSupport; readonly fixes only
        /// the reference, so its contents can still change.
        /// </summary>
        public static readonly ImportModel ImportModel = new ImportModel();
    }
}
