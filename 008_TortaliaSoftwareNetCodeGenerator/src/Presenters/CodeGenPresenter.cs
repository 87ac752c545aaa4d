/*
 * Acts as the presenter between an ICodeGenView and the project, keyword, property and settings
 * logic. It turns selected database tables into entities and merges them with the ones already
 * shown. It opens and saves project JSON files and remembers the current path, and it finds
 * TextTransform.exe. It also runs code generation. GenerateCode() builds and validates parameters
 * from the view, then starts a background task running GenerateCode(parms). That task runs this
 * pipeline: clean the template tree, put absolute paths into the templates, transform every .tt
 * file, copy results to the output folder, restore the placeholders and clean again. The
 * parameters of the latest run are kept in _codeGenParms, which Cancel and the event handlers
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TortaliaSoftware.Common;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;
using TortaliaSoftware.NetDataAccessLayer;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Presenters
{
    public class CodeGenPresenter
    {
        /// <summary>
        /// Holds the parameters of the latest run started by GenerateCode(). It is null until the
        /// first run, so Cancel does nothing before then. The event handlers detach themselves from
        /// this instance, not from the sender.
        /// </summary>
        private CodeGenParms _codeGenParms;
        /// <summary>
        /// Evaluated on every access through the keyword logic rather than stored in a field.
        /// </summary>
        private List<KeywordItem> KeywordList => _keywordLogic.GetKeywordList();
        private readonly KeywordLogic _keywordLogic = new KeywordLogic();
        private EnhancePropertiesLogic _enhancePropertiesLogic = new EnhancePropertiesLogic();
        /// <summary>
        /// Path of the project file the current project was opened from or saved to. An empty value
        /// makes SaveProject show the save dialog.
        /// </summary>
        private string _projectPath = string.Empty;
        public ICodeGenView View { get; set; }
        private readonly SettingsConfig _settingsConfig;
        private readonly SettingsLogic _settingsLogic;

        /// <summary>
        /// Starts the view on a fresh, empty project with View.Entities pointed at that project's
        /// entity list, and marks it clean.
        /// </summary>
        public CodeGenPresenter(ICodeGenView view)
        {
            // These two names configure SettingsLogic; the "Global" keys LastProject and
            // TextTransformPath are read and written through it below.
            _settingsConfig = new SettingsConfig { CompanyName = "TortaliaSoftware", ProjectName = "NetCodeGenerator" };
            _settingsLogic = new SettingsLogic(_settingsConfig);
            View = view;
            View.Project = new CodeGenProject();
            View.Entities = View.Project.Entities;
            View.IsDirty = false;
        }

        /// <summary>
        /// Only tables that are selected and have at least one selected field become entities, and
        /// each selected field becomes one property. The result is merged with View.Entities and
        /// returned without being assigned to the view.
        /// </summary>
        public List<CodeGenEntity> ConvertTablesToEntities(List<Table> tables)
        {
            var newList  = new List<CodeGenEntity>();

            foreach (var table in tables)
            {
                if (!table.Selected)
                    continue;

                // A selected table whose fields are all unselected produces no entity at all.
                if (table.Fields.Any(o => o.Selected))
                {
                    var entity = new CodeGenEntity();
                    entity.Name = table.TableName;

                    foreach (var field in table.Fields)
                    {
                        if (!field.Selected)
                            continue;

                        var prop = new CodeGenProp();
                        prop.Name = field.ColumnName;
                        
                        // When the field has no database type, DataType keeps whatever CodeGenProp
                        // starts with.
                        if (field.DatabaseType != null)
                            prop.DataType = DbTypeToDataType(field.DatabaseType.Value);
                        
                        prop.AllowNull = field.AllowDbNull;
                        prop.Length = field.Length;

                        // Runs after name, type, nullability and length are set, so the
                        // enhancement sees all of them.
                        _enhancePropertiesLogic.EnhanceProperty(prop);

                        entity.Properties.Add(prop);
                    }

                    newList.Add(entity);
                }
            }

            return CombineEntities(View.Entities, newList);
        }

        /// <summary>
        /// Returns a new list that starts as a shallow copy of existingList. A new entity is added
        /// only when no existing entity has the same name, compared case-insensitively. Otherwise
        /// only its properties missing from the existing entity are appended to that existing
        /// object, which changes it in place. Example: existing "Customer" with "Id", new
        /// "customer" with "ID" and "Name", gives Customer with Id and Name. The new entity itself
        /// is dropped.
        /// </summary>
        public List<CodeGenEntity> CombineEntities(List<CodeGenEntity> existingList, List<CodeGenEntity> newList)
        {
            var combined = existingList.ToList();

            foreach (var newEntity in newList)
            {
                // Looks in the original existingList, not in the growing combined list.
                var existingEntity = existingList.FirstOrDefault(o => o.Name.ToLower() == newEntity.Name.ToLower());
                if (existingEntity == null)
                {
                    combined.Add(newEntity);
                    continue;
                }

                foreach (var newProp in newEntity.Properties)
                {
                    var existingProp = existingEntity.Properties.FirstOrDefault(o => o.Name.ToLower() == newProp.Name.ToLower());

                    if (existingProp == null)
                    {
                        existingEntity.Properties.Add(newProp);
                    }
                }
            }

            // The merged list is sorted by name before it is returned.
            combined = combined.OrderBy(o => o.Name).ToList();
            return combined;
        }

        /// <summary>
        /// First tries a direct match by name: when DataType has a member named like the DbType
        /// value, that member is returned. Values without a same-named member fall through to the
        /// switch. Any DbType not listed there throws ArgumentOutOfRangeException.
        /// </summary>
        private DataType DbTypeToDataType(DbType dbType)
        {
            if (Enum.TryParse(dbType.ToString(), out DataType result))
                return result;

            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.StringFixedLength:
                case DbType.AnsiStringFixedLength:
                case DbType.Xml:
                    return DataType.String;
                case DbType.Object:
                    return DataType.Binary;
                case DbType.Date:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return DataType.DateTime;
                case DbType.VarNumeric:
                    return DataType.Decimal;
                case DbType.SByte:
                    return DataType.Byte;
                default:
                    throw new ArgumentOutOfRangeException("Could not convert from DbType to DataType: " +
                                                          dbType.ToString());
            }
        }

        /// <summary>
        /// Restores the project named in the LastProject setting. If the setting is empty or the
        /// file no longer exists, the view is left untouched.
        /// </summary>
        public void OpenLastProject()
        {
            var lastProject = _settingsLogic.GetSetting("Global", "LastProject");

            if (!string.IsNullOrEmpty(lastProject) && File.Exists(lastProject))
            {
                // Unlike OpenProject, this does not rewrite the LastProject setting.
                var project = CodeGenProject.LoadFromFile(lastProject, false);

                View.Project = project;
                View.Entities = project.Entities;
                View.TemplateDirectory = project.TemplateDirectory;
                View.OutputDirectory = project.OutputDirectory;

                // With no entities, SelectedEntity keeps its previous value.
                if (View.Entities.Any())
                    View.SelectedEntity = View.Entities.First();

                View.State = ViewState.ProjectSelected;
                View.UpdateState();
                // Remembering the path lets a later SaveProject write straight to this file
                // without a dialog.
                _projectPath = lastProject;
                View.IsDirty = false;                
            }
        }   
        /// <summary>
        /// A cancelled dialog returns an empty path, and then nothing changes.
        /// </summary>
        public void OpenProject()
        {
            var ext = "JSON files (*.json) |*.json";
            var filePath = View.OpenFile("Open Project", string.Empty, ext);

            if (!string.IsNullOrEmpty(filePath))
            {
                var project = CodeGenProject.LoadFromFile(filePath, false);

                View.Project = project;
                View.Entities = project.Entities;
                View.TemplateDirectory = project.TemplateDirectory;
                View.OutputDirectory = project.OutputDirectory;

                if (View.Entities.Any())
                    View.SelectedEntity = View.Entities.First();

                View.State = ViewState.ProjectSelected;
                View.UpdateState();
                _projectPath = filePath;
                // Stored so OpenLastProject can reopen this file next time.
                _settingsLogic.SaveSetting("Global", "LastProject", _projectPath);
                View.IsDirty = false;
            }
        }

        /// <summary>
        /// BuildProject first copies the current view values into the project object, so the file
        /// reflects what is on screen.
        /// </summary>
        public void SaveProject()
        {
            var project = BuildProject();

            // The save dialog is shown when there is no path yet or when the folder of the
            // remembered path no longer exists. If the dialog is cancelled, _projectPath becomes
            // empty and the project stays dirty.
            if (string.IsNullOrEmpty(_projectPath) ||
                !Directory.Exists(FileUtil.ExtractPath(_projectPath)))
            {
                var ext = "JSON files (*.json) |*.json";
                _projectPath = View.SaveFile("Save Project", string.Empty, ext, "*.json");

                if (!string.IsNullOrEmpty(_projectPath))
                {
                    project.SaveToFile(_projectPath);
                    // LastProject is only updated in the dialog branch; saving to the already
                    // known path leaves the setting as it is.
                    _settingsLogic.SaveSetting("Global", "LastProject", _projectPath);
                }
            }
            else
            {
                project.SaveToFile(_projectPath);
            }

            if (!string.IsNullOrEmpty(_projectPath))
                View.IsDirty = false;
        }

        /// <summary>
        /// Always asks for a path. On cancel, _projectPath, the setting and the dirty flag are all
        /// left unchanged.
        /// </summary>
        public void SaveAsProject()
        {
            var project = BuildProject();
            var ext = "JSON files (*.json) |*.json";
            var filePath = View.SaveFile("Save As Project", string.Empty, ext, "*.json");

            if (!string.IsNullOrEmpty(filePath))
            {
                _projectPath = filePath;
                project.SaveToFile(_projectPath);
                _settingsLogic.SaveSetting("Global", "LastProject", _projectPath);
                View.IsDirty = false;
            }
        }
        /// <summary>
        /// Changes View.Project in place and returns that same instance, not a copy.
        /// </summary>
        public CodeGenProject BuildProject()
        {
            var project = View.Project;
            project.TemplateDirectory = View.TemplateDirectory;
            project.OutputDirectory = View.OutputDirectory;
            // Needed because AddEntity, RenameEntity and DeleteEntity assign new lists to
            // View.Entities, which the project's own Entities list would otherwise not follow.
            project.Entities = View.Entities;
            return project;
        }

        public void NewProject()
        {
            View.Project = new CodeGenProject();
            View.Entities = View.Project.Entities;
            View.SelectedEntity = null;
            View.State = ViewState.Initial;
            View.UpdateState();
            View.IsDirty = false;
            // Clearing the path makes the next SaveProject prompt for a file.
            _projectPath = string.Empty;
        }

        /// <summary>
        /// Tries sources in order: the saved setting if that file exists, then a search of standard
        /// install folders, then a warning followed by a file dialog. Whatever the search or dialog
        /// yields is saved, so later calls use the setting. Returns empty if the user cancels, and
        /// ValidateParms then rejects the parameters.
        /// </summary>
        public string GetTextTransformPath()
        {
            var saved = _settingsLogic.GetSetting("Global", "TextTransformPath");

            if (string.IsNullOrEmpty(saved) || !File.Exists(saved))
            {
                saved = TryToFindTextTransform();
                if (string.IsNullOrEmpty(saved))
                {
                    var message = "Could not find TextTransform.exe. Please specify the location. Example: C:\\Program Files (x86)\\Microsoft Visual Studio\\2019\\Professional\\Common7\\IDE\\TextTransform.exe";
                    View.MessageBoxWarning(message, "Could not find TextTransform.exe");

                    var ext = "TextTransform.exe|TextTransform.exe";
                    saved = View.OpenFile("Open TextTransform.exe", string.Empty, ext);
                }

                if (!string.IsNullOrEmpty(saved))
                {
                    _settingsLogic.SaveSetting("Global", "TextTransformPath", saved);
                }
            }

            return saved;
        }

        /// <summary>
        /// Does nothing unless path is an existing directory and a .sln or .csproj is found at the
        /// root template directory above it. The found file is passed to Process.Start.
        /// </summary>
        public void OpenSolution(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (Directory.Exists(path))
                {
                    var solutionPath = GetSolutionPath(path);

                    if (!string.IsNullOrEmpty(solutionPath))
                    {
                        System.Diagnostics.Process.Start(solutionPath);
                    }
                }
            }
        }

        /// <summary>
        /// The candidates are checked in the order 3, 4, 1, 2, not in numeric order, and the first
        /// existing directory wins. If none exists, the exception lists all four in that checked
        /// order.
        /// </summary>
        public string GetDefaultTemplatePath()
        {
            //Scenario 1 - At the root of the repository
            var option1 = @"C:\_git\NET-Code-Generator-Templates";
            
            //Scenario 2 - For an installed sample
            var option2 = Path.Combine(FileUtil.GetAppDataDirectory(), "NET-Code-Generator-Templates");
            
            //Scenario 3 - For a developer - at the same level at generator
            var option3 = Path.Combine(FileUtil.GetCurrentDirectory(), "NET-Code-Generator-Templates");
            
            //Scenario 4 - For a developer - parent directory of generator
            var option4 = Path.Combine(FileUtil.GetParentDirectory(FileUtil.GetCurrentDirectory()), "NET-Code-Generator-Templates");

            if (Directory.Exists(option3))
                return option3;

            if (Directory.Exists(option4))
                return option4;

            if (Directory.Exists(option1))
                return option1;

            if (Directory.Exists(option2))
                return option2;

            throw new DirectoryNotFoundException("Could not find any of these directories:" + Environment.NewLine + option3 + Environment.NewLine + option4 + Environment.NewLine + option1 + Environment.NewLine + option2 + Environment.NewLine );
        }

        /// <summary>
        /// Only the top level of the root template directory is searched, and a .sln file is
        /// preferred over a .csproj. Returns null when neither exists, which OpenSolution treats as
        /// nothing to open.
        /// </summary>
        private string GetSolutionPath(string path)
        {
            var root = GetRootTemplateDirectory(path);

            var solutionFiles = Directory.GetFiles(root, "*.sln", SearchOption.TopDirectoryOnly);
            var projectFiles = Directory.GetFiles(root, "*.csproj", SearchOption.TopDirectoryOnly);

            var solutionPath = solutionFiles.FirstOrDefault();
            var projectPath = projectFiles.FirstOrDefault();

            if (!string.IsNullOrEmpty(solutionPath))
                return solutionPath;

            return projectPath;
        }

        /// <summary>
        /// Cuts the path right after the first occurrence of the folder name. Example:
        /// "C:\src\NET-Code-Generator-Templates\Web\Api" gives
        /// "C:\src\NET-Code-Generator-Templates". The regex in the pre- and post-process steps
        /// reaches the last occurrence instead.
        /// </summary>
        public string GetRootTemplateDirectory(string path)
        {
            var indexOfCodeGen = path.IndexOf("NET-Code-Generator-Templates");
            return path.Substring(0, indexOfCodeGen + "NET-Code-Generator-Templates".Length);
        }

        /// <summary>
        /// Always asks the user, even when a path is already saved. The dialog is pre-filled with
        /// the searched path when one exists, since File.Exists on an empty string is false. A
        /// cancelled dialog returns empty and leaves the setting as it was.
        /// </summary>
        public string SetTextTransformPath()
        {
            string saved = TryToFindTextTransform();
            var defaultPath = string.Empty;

            if (File.Exists(saved))
            {
                defaultPath = Path.GetFullPath(saved);
            }

            var message = "Please specify the location of TextTransform.exe. Example: C:\\Program Files (x86)\\Microsoft Visual Studio\\2019\\Professional\\Common7\\IDE\\TextTransform.exe";
            View.MessageBoxWarning(message, "Specify location of TextTransform.exe");

            var ext = "TextTransform.exe|TextTransform.exe";
            saved = View.OpenFile("Open TextTransform.exe", defaultPath, ext);

            if (!string.IsNullOrEmpty(saved))
            {
                _settingsLogic.SaveSetting("Global", "TextTransformPath", saved);
            }

            return saved;
        }

        /// <summary>
        /// Searches the current drive only, trying versions from 2031 down to 2017. For each
        /// version it tries Enterprise, Professional and Community, in that order, which is 45
        /// paths in all. The first file that exists is returned, or an empty string if none does.
        /// </summary>
        private string TryToFindTextTransform()
        {
            #region Dynamic Directories

            var top = 2031;
            var bottom = 2017; //TextTransform was not present before 2017
            List<string> directories = new List<string>()
            {
                $@"Program Files (x86)\Microsoft Visual Studio\{top}\Enterprise\Common7\IDE\TextTransform.exe",
                $@"Program Files (x86)\Microsoft Visual Studio\{top}\Professional\Common7\IDE\TextTransform.exe",
                $@"Program Files (x86)\Microsoft Visual Studio\{top}\Community\Common7\IDE\TextTransform.exe",
            };

            #endregion

            // Example: a current drive letter "C" gives the root "C:\", which Path.Combine
            // prefixes to each relative path.
            var drive = FileUtil.GetCurrentDriveLetter() + ":\\";
                        
            for (int version = top; version >= bottom; version--)
            {
                foreach (var dir in directories)
                {
                    // Each template string contains the year exactly once. Replacing "2031" with,
                    // for example, "2019" gives "Program Files (x86)\Microsoft Visual
                    // Studio\2019\Enterprise\Common7\IDE\TextTransform.exe".
                    var alternateDir = dir.Replace(top.ToString(), version.ToString());
                    var path = Path.Combine(drive, alternateDir);
                    if (File.Exists(path))
                        return path;
                }                
            }

            return string.Empty;
        }

        /// <summary>
        /// Finds names that occur more than once, ignoring case and skipping null names. For each
        /// such name, it renames only the last matching property, scanning from the end, warns the
        /// user and stops for that name. Example: "Name" and "name" leave "Name" and "name1". With
        /// three copies only the last is renamed, so two duplicates remain until the next call.
        /// </summary>
        public void PreventDuplicateColumns(CodeGenEntity selectedEntity)
        {
            var duplicates = selectedEntity.Properties.Where(o => o.Name != null).Select(o => o.Name.ToLower()).GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();

            if (duplicates.Any())
            {
                foreach (var duplicateName in duplicates)
                {
                    for (var ctr = selectedEntity.Properties.Count - 1; ctr >= 0; ctr--)
                    {
                        if (selectedEntity.Properties[ctr].Name.ToLower() == duplicateName)
                        {
                            // A trailing digit is incremented, as in "Code1" to "Code2"; otherwise
                            // "1" is appended.
                            if (Char.IsNumber(selectedEntity.Properties[ctr].Name[selectedEntity.Properties[ctr].Name.Length - 1]))
                            {
                                selectedEntity.Properties[ctr].Name =
                                    IncrementColumnName(selectedEntity.Properties[ctr].Name);
                            }
                            else
                            {
                                selectedEntity.Properties[ctr].Name += "1";    
                            }
                            
                            View.MessageBoxWarning("Property name already exists. Renamed to " + selectedEntity.Properties[ctr].Name, "Property already exists");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks StringUtil.ExtractNumbers for the number in the name. If the name ends with that
        /// string, the number is parsed, increased by one and written back with Replace; otherwise
        /// "1" is appended. Convert.ToInt32 throws OverflowException when the digits exceed the int
        /// range.
        /// </summary>
        private string IncrementColumnName(string columnName)
        {
            var number = StringUtil.ExtractNumbers(columnName);

            if (columnName.EndsWith(number))
            {
                var newNumber = Convert.ToInt32(number) + 1;
                var newColumnName = columnName.Replace(number, newNumber.ToString());
                return newColumnName;
            }

            return columnName + "1";
        }
        public void SaveFieldAsKeyword(CodeGenProp prop)
        {
            _keywordLogic.SaveFieldAsKeyword(prop);
        }

        /// <summary>
        /// Keywords containing an underscore are left out, and the rest are returned in
        /// alphabetical order.
        /// </summary>
        public List<string> GetKeywordStrings()
        {
            var result = KeywordList.Where(o => !o.Keyword.Contains("_")).Select(o => o.Keyword).OrderBy(o => o);
            return result.ToList();
        }

        /// <summary>
        /// Returns without changing anything when no entity is selected, the index is outside the
        /// property list, or the property already has a DataType, so a type the user chose is never
        /// overwritten. The dirty flag is set before the blank-name check, so a blank name still
        /// marks the project dirty.
        /// </summary>
        public void SetDataTypeBasedOnPropertyName(int propIndex)
        {
            if (View.SelectedEntity == null)
                return;

            if (propIndex < 0 || propIndex > View.SelectedEntity.Properties.Count - 1)
                return;

            if (View.SelectedEntity.Properties[propIndex].DataType != null)
                return;

            View.IsDirty=true;
            var selectedProp = View.SelectedEntity.Properties[propIndex];
            if (string.IsNullOrEmpty(selectedProp.Name)) return;
            _enhancePropertiesLogic.EnhanceProperty(selectedProp);
        }

        /// <summary>
        /// Removes at most one entity, the last one whose name matches exactly and
        /// case-sensitively. The project is marked dirty even when no entity matches. Afterwards
        /// the first remaining entity, or null, becomes selected.
        /// </summary>
        public void DeleteEntity(string name)
        {
            View.IsDirty = true;
            for (var count = View.Entities.Count - 1; count >= 0; count--)
            {
                if (View.Entities[count].Name == name)
                {
                    View.Entities.RemoveAt(count);
                    break;
                }
            }

            // Assigns a fresh copy of the list rather than the edited one.
            View.Entities = View.Entities.ToList();
            View.SelectedEntity = View.Entities.FirstOrDefault();
            View.UpdateState();
        }

        /// <summary>
        /// First throws InvalidOperationException when no entity has exactly oldName. The new name
        /// is not checked against existing names.
        /// </summary>
        public void RenameEntity(string oldName, string newName)
        {
            View.IsDirty = true;
            var entity = View.Entities.First(o => o.Name == oldName);
            entity.Name = newName;
            View.Entities = View.Entities.OrderBy(o => o.Name).ToList();
            View.SelectedEntity = entity;
        }

        /// <summary>
        /// An exact, case-sensitive name match returns the existing entity instead of adding one.
        /// The dirty flag is still set in that case. A new entity is added, the list is re-sorted
        /// into a new list, and the entity becomes selected.
        /// </summary>
        public CodeGenEntity AddEntity(string name, bool showWarning)
        {
            View.IsDirty = true;
            var entity = View.Entities.FirstOrDefault(o => o.Name == name);
            if (entity != null)
            {
                if (showWarning)
                    View.MessageBoxWarning("A table with that name already exists", "Table Exists");

                return entity;
            }
            
            entity = new CodeGenEntity()
            {
                Name = name
            };
            View.Entities.Add(entity);
            View.Entities = View.Entities.OrderBy(o => o.Name).ToList();
            View.SelectedEntity = entity;
            View.UpdateState();

            return entity;
        }

        /// <summary>
        /// Runs on the caller's thread: clear the status bar, build parameters (which may prompt
        /// for TextTransform.exe), validate, switch the view to Generating and let it process
        /// pending events. Only then is generation started as a task. That task is not awaited, so
        /// this returns at once and failures reach the view through ExceptionEvent.
        /// </summary>
        public void GenerateCode()
        {
            View.ClearStatusBar();

            _codeGenParms = ViewToCodeGenParms();
            ValidateParms(_codeGenParms);
            CodeGenProject.ValidateProject(_codeGenParms.Project);

            View.State = ViewState.Generating;
            View.UpdateState();
            View.DoEvents();

            GenerateCodeAsync(_codeGenParms);
        }

        /// <summary>
        /// Runs code generation
        /// </summary>
        /// <returns></returns>
        public Task GenerateCodeAsync(CodeGenParms parms)
        {
            // Returns the task without waiting for it; an exception thrown by GenerateCode(parms)
            // faults this task.
            return Task.Factory.StartNew(() => GenerateCode(parms));
        }

        /// <summary>
        /// Performs all code generation steps
        /// </summary>
        /// <returns></returns>
        public void GenerateCode(CodeGenParms parms)
        {
            try
            {
                if (parms == null)
                    throw new ArgumentNullException(nameof(parms));

                ValidateParms(parms);

                // Replaces the start time set in ViewToCodeGenParms with the moment generation
                // really begins.
                parms.StartTime = DateTime.Now;
                Starting();

                CleanupOldGeneratedFiles(parms);
                DeleteEmptyDirectories(parms);
                CountTemplates(parms);
                PreProcessTemplates(parms);
                TransformTemplates(parms);
                CopyFilesToOutput(parms);
                PostProcessTemplates(parms);
                CleanupOldGeneratedFiles(parms);
                DeleteEmptyDirectories(parms);
                DoneGenerating(parms);
            }
            catch (Exception ex)
            {
                // Restores the placeholders in the templates even after a failure. Any error from
                // this attempt is swallowed so the original exception is the one reported.
                try
                {
                    PostProcessTemplates(parms);
                }
                catch (Exception)
                {

                }

                // parms is null only when the ArgumentNullException above was thrown; the rethrow
                // then faults the task.
                parms?.RaiseExceptionEvent(ex);
                throw;
            }
        }
        private void Starting()
        {
            View.State = ViewState.Generating;
            View.UpdateState();
        }

        /// <summary>
        /// EndTime is set in both branches. A cancelled run reports Canceled; a finished run
        /// reports Finished and also raises CompleteEvent. Either way the view returns to
        /// ProjectSelected. TransformTemplates calls this after setting IsCancelled, so a failed
        /// transform reports Canceled.
        /// </summary>
        private void DoneGenerating(CodeGenParms parms)
        {
            if (parms.IsCancelled)
            {
                parms.EndTime = DateTime.Now;
                var progressinfo = new ProgressInfo(parms, OperationStatus.Canceled);
                parms.RaiseProgressEvent(progressinfo);
            }
            else
            {
                parms.EndTime = DateTime.Now;
                var progressinfo = new ProgressInfo(parms, OperationStatus.Finished);
                parms.RaiseProgressEvent(progressinfo);
                parms.RaiseCompleteEvent();
            }

            View.State = ViewState.ProjectSelected;
            View.UpdateState();
        }

        private void CountTemplates(CodeGenParms parms)
        {
            if (parms.IsCancelled)
                return;

            var progressinfo = new ProgressInfo(parms, OperationStatus.CountingTemplates);
            parms.RaiseProgressEvent(progressinfo);
            // Counts .tt files in all subdirectories; this runs after cleanup and before any
            // template is transformed.
            parms.TotalTemplateCount = Directory.GetFiles(parms.TemplateDirectory, "*.tt", SearchOption.AllDirectories).Length;
        }

        /// <summary>
        /// Validation runs before the three handlers are attached, so parameters that fail
        /// validation leave no subscriptions behind.
        /// </summary>
        private CodeGenParms ViewToCodeGenParms()
        {
            var parms = new CodeGenParms();
            parms.TemplateDirectory = View.TemplateDirectory;
            parms.OutputDirectory = View.OutputDirectory;

            parms.Project = View.Project;
            parms.StartTime = DateTime.Now;

            parms.TextTransformFilePath = GetTextTransformPath();          
      

            ValidateParms(parms);

            parms.ProgressEvent += ProgressEvent;
            parms.ExceptionEvent += ExceptionEvent;
            parms.CompleteEvent += CompleteEvent;
            return parms;
        }

        /// <summary>
        /// Detaches all three handlers from _codeGenParms, returns the view to ProjectSelected and
        /// passes the exception to the view.
        /// </summary>
        public void ExceptionEvent(object sender, Exception ex)
        {
            _codeGenParms.ProgressEvent -= ProgressEvent;
            _codeGenParms.ExceptionEvent -= ExceptionEvent;
            _codeGenParms.CompleteEvent -= CompleteEvent;
            View.State = ViewState.ProjectSelected;
            View.UpdateState();
            View.HandleException(ex);
        }
        /// <summary>
        /// Detaches the handlers in the same way as ExceptionEvent, then returns the view to
        /// ProjectSelected.
        /// </summary>
        public void CompleteEvent(object sender)
        {

            _codeGenParms.ProgressEvent-=ProgressEvent;
            _codeGenParms.ExceptionEvent -= ExceptionEvent;
            _codeGenParms.CompleteEvent -= CompleteEvent;
            View.State = ViewState.ProjectSelected;
            View.UpdateState();


        }
        public void ProgressEvent(object sender, ProgressInfo progressInfo)
        {
            View.Progress = progressInfo.Progress;
            View.OperationStatus = progressInfo.OperationStatusText;
            View.GenerationStatus = progressInfo.GenerationStatus;
        }

        /// <summary>
        /// Copies the template tree, including the files the transform wrote beside the templates,
        /// into the output directory. Templates and .out files are excluded.
        /// </summary>
        private void CopyFilesToOutput(CodeGenParms parms)
        {
            if (parms.IsCancelled)
                return;

            var progressinfo = new ProgressInfo(parms, OperationStatus.CopyingFiles);
            parms.RaiseProgressEvent(progressinfo);

            List<string> doNotCopyFileTypes = new List<string>();
            doNotCopyFileTypes.Add("*.tt");
            doNotCopyFileTypes.Add("*.out");


            FileUtil.CopyDirectory(parms.TemplateDirectory, parms.OutputDirectory, doNotCopyFileTypes);

        }

        /// <summary>
        /// Deletes each subdirectory of the template tree that has no .tt file anywhere beneath it.
        /// Directory.Delete without the recursive flag only succeeds on an empty directory. This
        /// relies on CleanupOldGeneratedFiles having removed the other files first, and on the
        /// longest paths being handled first. Example: "T\A\B" is deleted before "T\A", so the
        /// parent is already empty when its turn comes.
        /// </summary>
        private void DeleteEmptyDirectories(CodeGenParms parms)
        {
            if (parms.IsCancelled)
                return;

            var progressinfo = new ProgressInfo(parms, OperationStatus.DeleteEmptyDirectories);
            parms.RaiseProgressEvent(progressinfo);

            var dirs =
                Directory.GetDirectories(parms.TemplateDirectory, "*", SearchOption
                        .AllDirectories).ToList()
                    .OrderByDescending(o => o.Length).ToList();

            foreach (var directory in dirs)
            {
                if (Directory.GetFiles(directory, "*.tt", SearchOption.AllDirectories).Length == 0)
                {
                    Directory.Delete(directory);
                }
            }
        }

        /// <summary>
        /// Deletes every file under the template directory whose extension is not ".tt", including
        /// files generated by an earlier run.
        /// </summary>
        private void CleanupOldGeneratedFiles(CodeGenParms parms)
        {
            if (parms.IsCancelled)
                return;

            var progressinfo = new ProgressInfo(parms, OperationStatus.CleanupOldFiles);
            parms.RaiseProgressEvent(progressinfo);

            var files = Directory.GetFiles(parms.TemplateDirectory, "*.*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                if (Path.GetExtension(file) != "tt" && Path.GetExtension(file) != ".tt")
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Has no cancellation check, so placeholders are restored even when a run is cancelled.
        /// The Includes folder is handled first, then the template files.
        /// </summary>
        private void PostProcessTemplates(CodeGenParms parms)
        {
            var progressinfo = new ProgressInfo(parms, OperationStatus.PostProcess);
            parms.RaiseProgressEvent(progressinfo);

            PostProcessIncludesDirectory(parms);
            PostProcessTemplateDirectory(parms);
        }

        private void PostProcessIncludesDirectory(CodeGenParms parms)
        {
            // The match takes everything from the drive letter (or the root "/") up to the last
            // "NET-Code-Generator-Templates" in the path, because .* is greedy. Example:
            // "C:\src\NET-Code-Generator-Templates\Web" gives
            // "C:\src\NET-Code-Generator-Templates". If nothing matches, match is empty and
            // Includes is looked up relative to the current directory.
            var regex = new Regex(@"(?:[A-Za-z]:\\|/).*[\\/]NET-Code-Generator-Templates", RegexOptions.Compiled);
            string match = regex.Match(parms.TemplateDirectory).ToString();

            // The Includes folder sits directly under the matched root; Directory.GetFiles throws
            // DirectoryNotFoundException when it is missing.
            var includeDir = Path.Combine(match, "Includes");
            var files = Directory.GetFiles(includeDir, "*.tt", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                var contents = File.ReadAllText(file);
                // Any occurrence of the absolute root in an include file becomes "$(projectDir)"
                // again, not only the ones inserted during pre-processing.
                contents = contents.Replace(match, "$(projectDir)");
                File.WriteAllText(file, contents);
            }  
        }

        /// <summary>
        /// Undoes PreProcessTemplateDirectory for every .tt file. The per-file directory literal
        /// must be reversed before the root is replaced, because that literal begins with the root.
        /// Replacing the root first would leave "$(projectDir)\Web" inside the literal, which would
        /// then no longer match.
        /// </summary>
        private static void PostProcessTemplateDirectory(CodeGenParms parms)
        {
            var regex = new Regex(@"(?:[A-Za-z]:\\|/).*[\\/]NET-Code-Generator-Templates", RegexOptions.Compiled);
            string match = regex.Match(parms.TemplateDirectory).ToString();

            var templateDir = parms.TemplateDirectory.TrimEnd('\\');
            var files = Directory.GetFiles(templateDir, "*.tt", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                var contents = File.ReadAllText(file);
                // Trimmed the same way as in pre-processing so the literal built here matches the
                // one written there.
                var fileSpecificDir = Path.GetDirectoryName(file).TrimEnd('\\');
                // Reverses the Host.TemplateFile substitution done in PreProcessTemplateDirectory.
                contents = contents.Replace($"@\"{fileSpecificDir}\"", "Path.GetDirectoryName(Host.TemplateFile)");
                contents = contents.Replace(match, "$(projectDir)");
                File.WriteAllText(file, contents);
            }
        }

        /// <summary>
        /// Only sets a flag. Each step checks it when it starts, and TransformTemplates checks it
        /// before each file, so a template already being transformed runs to the end.
        /// </summary>
        public void Cancel()
        {
            if (_codeGenParms != null)
            {
                _codeGenParms.IsCancelled = true;
            }
        }

        /// <summary>
        /// Loads the global settings into the project, then writes the whole project to
        /// GenerationInput.json in the root template directory before any template runs. The
        /// templates are then transformed in parallel, each by a TextTransform.exe call with the
        /// template path. Once the flag is set, state.Stop keeps further iterations from starting.
        /// </summary>
        private void TransformTemplates(CodeGenParms parms)
        {
            if (parms.Project == null)
                throw new ArgumentNullException($"{nameof(parms)}.Project is null");

            parms.Project.Settings = GlobalSettingsLogic.LoadSettings();

            // Uses the first occurrence of the folder name in the template directory.
            var path = Path.Combine(GetRootTemplateDirectory(parms.TemplateDirectory), "GenerationInput.json");
            parms.Project.SaveToFile(path);

            var progressinfo = new ProgressInfo(parms, OperationStatus.Generating);
            parms.RaiseProgressEvent(progressinfo);

            Parallel.ForEach(Directory.GetFiles(parms.TemplateDirectory, "*.tt", SearchOption.AllDirectories),
                (file, state) =>
                {
                    try
                    {
                        if (parms.IsCancelled)
                        {
                            if (!state.IsStopped)
                                state.Stop();

                            return;
                        }

                        progressinfo = new ProgressInfo(parms, OperationStatus.Generating);
                        progressinfo.GenerationStatus = $"Transforming template {FileUtil.ExtractFileName(file)}";
                        parms.RaiseProgressEvent(progressinfo);

                        ProcessUtil.ShellCatchErrors(parms.TextTransformFilePath, file);
                        parms.IncrementGeneratedTemplateCount();
                    }
                    catch (Exception ex)
                    {
                        parms.IsCancelled = true;
                        DoneGenerating(parms);
                        parms.RaiseExceptionEvent(ex);
                        if (!state.IsStopped)
                            state.Stop();

                        throw;
                    }
                    
                });

            progressinfo = new ProgressInfo(parms, OperationStatus.Generating);
            progressinfo.GenerationStatus = string.Empty;
        }

        /// <summary>
        /// Skipped once the run is cancelled. Post-processing still runs afterwards, and its
        /// replacements then find nothing to undo.
        /// </summary>
        private void PreProcessTemplates(CodeGenParms parms)
        {
            if (parms.IsCancelled)
                return;

            var progressinfo = new ProgressInfo(parms, OperationStatus.PreProcess);
            parms.RaiseProgressEvent(progressinfo);

            PreProcessIncludeDirectory(parms);
            PreProcessTemplateDirectory(parms);
        }

        /// <summary>
        /// Replaces the string $(projectDir) with the absolute path so TextTransform.exe works.
        /// $(projectDir) is a Shared Project feature in Visual Studio that does not work
        /// from a command line.
        /// </summary>
        private void PreProcessIncludeDirectory(CodeGenParms parms)
        {
            var regex = new Regex(@"(?:[A-Za-z]:\\|/).*[\\/]NET-Code-Generator-Templates", RegexOptions.Compiled);
            string match = regex.Match(parms.TemplateDirectory).ToString();

            // Same root as in PostProcessIncludesDirectory, so both passes touch the same include
            // files.
            var includeDir = Path.Combine(match, "Includes");
            var files = Directory.GetFiles(includeDir, "*.tt", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                var contents = File.ReadAllText(file);
                // Example: with the template directory "C:\src\NET-Code-Generator-Templates\Web",
                // each "$(projectDir)" becomes "C:\src\NET-Code-Generator-Templates".
                contents = contents.Replace("$(projectDir)", match);
                File.WriteAllText(file, contents);
            }           
        }

        /// <summary>
        /// For each .tt file, "$(projectDir)" first becomes the absolute root. Then every
        /// "Path.GetDirectoryName(Host.TemplateFile)" becomes a verbatim string literal of that
        /// file's own folder. Example: "C:\src\NET-Code-Generator-Templates\Web\Api.tt" gets
        /// @"C:\src\NET-Code-Generator-Templates\Web". PostProcessTemplateDirectory relies on
        /// exactly this form to reverse it.
        /// </summary>
        private static void PreProcessTemplateDirectory(CodeGenParms parms)
        {
            var regex = new Regex(@"(?:[A-Za-z]:\\|/).*[\\/]NET-Code-Generator-Templates", RegexOptions.Compiled);
            string match = regex.Match(parms.TemplateDirectory).ToString();

            // TrimEnd only removes trailing backslashes, so a path ending in "/" is kept as it is.
            var templateDir = parms.TemplateDirectory.TrimEnd('\\');
            var files = Directory.GetFiles(templateDir, "*.tt", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                var contents = File.ReadAllText(file);
                var fileSpecificDir = Path.GetDirectoryName(file).TrimEnd('\\');               
                contents = contents.Replace("$(projectDir)", match);
                contents = contents.Replace("Path.GetDirectoryName(Host.TemplateFile)", $"@\"{fileSpecificDir}\"");
                File.WriteAllText(file, contents);
            }
        }
        
        /// <summary>
        /// Checks in order, and the first failure throws. The template directory must exist and
        /// contain at least one .tt file somewhere beneath it, TextTransform.exe must exist, and
        /// the output directory must already exist, since it is not created here.
        /// </summary>
        private void ValidateParms(CodeGenParms parms)
        {
            if (String.IsNullOrEmpty(parms.TemplateDirectory))
                throw new ArgumentNullException("parms.TemplateDirectory");
            
            if (!Directory.Exists(parms.TemplateDirectory))
                throw new DirectoryNotFoundException("Directory not found: " + parms.TemplateDirectory);
            
            if (Directory.GetFiles(parms.TemplateDirectory, "*.tt", SearchOption.AllDirectories).Length == 0)
                throw new FileNotFoundException("No T4 Templates (*.tt) found in directory " + parms.TemplateDirectory);
            
            if (String.IsNullOrEmpty(parms.TextTransformFilePath))
                throw new ArgumentNullException("parms.TextTransformFilePath");
            
            if (!File.Exists(parms.TextTransformFilePath))
                throw new FileNotFoundException("File not found: " + parms.TextTransformFilePath);
            
            if (String.IsNullOrEmpty(parms.OutputDirectory))
                throw new ArgumentNullException("parms.OutputDirectory");
            
            if (!Directory.Exists(parms.OutputDirectory))
                throw new DirectoryNotFoundException("Directory not found: " + parms.OutputDirectory);
        }

        public void LoadKeywords()
        {
            _keywordLogic.LoadKeywords();
        }


    }
}
