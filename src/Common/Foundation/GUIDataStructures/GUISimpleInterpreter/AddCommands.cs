using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructures.Visitor;
using torneTec.Common.Foundation.GUIDataStructures.Controls;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter
{
    /// <summary>
    /// contains functions to commands to a given instance of SimpleInterpreter.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AddCommands
    {
        /// <summary>
        /// adds commands of static classes of SimpleInterpreter.GUI namespace to parameter sI
        /// </summary>
        /// <param name="sI">SimpleInterpreter to be operated on</param>
        public static void AddBasicCommands(SimpleInterpreter sI)
        {
            // The identity name mapping registers every command under its plain name.
            AddBasicCommands(sI, (string name) => name);
        }

        /// <summary>
        /// adds commands of static classes of SimpleInterpreter.GUI namespace to parameter sI
        /// </summary>
        /// <param name="sI">SimpleInterpreter to be operated on</param>
        /// <param name="nC"></param>
        public static void AddBasicCommands(SimpleInterpreter sI, Functor<string, string> nC)
        {
            // nC maps each plain command name to the registered name, so the same set can be added
            // under prefixed or renamed names.
            sI.AddFullInterpreterFunctor(nC("WindowsFormsKeys"),
                InterpretInnerAsWindowsFormsKeys);
            Menus menus = new Menus(sI);
            sI.AddFullInterpreterFunctor(nC("AddToMenu"),
                menus.InterpretAddToMenu);
            sI.AddInterpreterFunctor(nC("CreateAddMenuItemsFunctor"),
                menus.GetAddMenuItemsFunctorDocumentedCommand());
            sI.AddFullInterpreterFunctor(nC("CreateMenuItem"),
                menus.InterpretCreateMenuItem);
            sI.AddFullInterpreterFunctor(nC("ContextMenuStripFunctor"),
                menus.InterpretContextMenuStripFunctor);
            sI.AddInterpreterFunctor(nC("GroupedContextMenuStripFunctor"),
                menus.InterpretGroupedContextMenuStripFunctor());
            sI.AddInterpreterFunctor(nC("ContextMenuGroup"),
                menus.InterpretContextMenuGroup());
            sI.AddInterpreterFunctor(nC("AddCopyMenuItem"),
                menus.GetAddCopyMenuItemDocumentedCommand());
            sI.AddInterpreterFunctor(nC("AddPasteMenuItem"),
                menus.GetAddPasteMenuItemDocumentedCommand());
            sI.AddInterpreterFunctor(nC("AddCopyCommand"),
                menus.GetCopyDocumentedCommand());
            sI.AddInterpreterFunctor(nC("AddPasteCommand"),
                menus.GetPasteDocumentedCommand());
            sI.AddFullInterpreterFunctor(nC("AddChangeAdditionalControlDataMenuItems"),
                menus.InterpretAddChangeAdditionalControlDataMenuItems);
            sI.AddFullInterpreterFunctor(nC("AddChangeAdditionalControlDataSubMenu"),
                menus.InterpretAddChangeAdditionalControlDataSubMenu);
            Find find = new Find(sI);
            sI.AddInterpreterFunctor(nC("FindControl"),
                find.GetFindControlDocumentedCommand());
            sI.AddFullInterpreterFunctor(nC("ButtonClick"),
                find.InterpretPerformButtonClick);
            sI.AddFullInterpreterFunctor(nC("SendKeys"),
                find.InterpretSendKeys);
            sI.AddFullInterpreterFunctor(nC("FlushEvents"),
                find.InterpretFlushEvents);
            Forests forests = new Forests(sI);
            sI.AddFullInterpreterFunctor(nC("ControlForest"),
                forests.InterpretControlForest);
            sI.AddFullInterpreterFunctor(nC("ControlParentForest"),
                forests.InterpretControlParentForest);
            Misc misc = new Misc(sI);
            sI.AddFullInterpreterFunctor(nC("PropertyColumn"),
                misc.InterpretPropertyColumn<object>);
            sI.AddFullInterpreterFunctor(nC("ViewControllerEventFunctor"),
                misc.InterpretViewControllerEventFunctor);
            sI.AddFullInterpreterFunctor(nC("Color"),
                misc.InterpretColor);
            sI.AddInterpreterFunctor(nC("Pen"),
                misc.GetPenDocumentedCommand());

            // The XML commands get the same name mapping as the commands above.
            AdditionalControlData.AddXmlCommands(sI, nC);
        }
        /// <summary>
        /// Add type dependent intepeters which depend on IView (implementiting type)
        /// </summary>
        public static void AddBasicCommands<T>(SimpleInterpreter sI, Functor<string, string> nC)
        {

            // These commands are generic in T, so they are registered separately from the
            // non-generic set.
            Misc misc = new Misc(sI);
            sI.AddInterpreterFunctor(nC("GetIAppearanceLevelledFunctorProperty"), misc.DocumentedCommandGetIAppearanceLevelledFunctorProperty<T>());
            sI.AddInterpreterFunctor(nC("GetIAppearanceSequenceFunctorProperty"), misc.DocumentedCommandGetIAppearanceSequenceFunctorProperty<T>());
            sI.AddInterpreterFunctor(nC("GetStandardTreeViewIAppearanceSequenceFunctorProperty"), misc.DocumentedCommandGetStandardTreeViewIAppearanceSequenceFunctorProperty<T>());

            sI.AddInterpreterFunctor(nC("HierarchyPropertyColumn"), misc.GetHierarchyPropertyColumnDocumentedCommand<T>());
            sI.AddInterpreterFunctor(nC("SetImageTag"), misc.GetSetImageTagDocumentedCommand());
        }
        /// <summary>
        /// Convert inner text of instance of System.Windows.Forms.Keys
        /// </summary>
        /// <param name="sI"></param>
        /// <param name="node"></param>
        /// <returns>Inner text as System.Windows.Forms.Keys</returns>
        [SICmdIndex(".NET", "Construct")]
        [SICmdShortDescription("Convert inner text of instance of System.Windows.Forms.Keys")]
        [SICmdReturn(typeof(Keys), "Inner text as System.Windows.Forms.Keys")]
        public static object InterpretInnerAsWindowsFormsKeys(SimpleInterpreter sI,
            XmlNode node)
        {
            // Enum.Parse throws on text that names no Keys member; comma-separated names are
            // combined into flags, and matching is case-sensitive.
            return Enum.Parse(typeof(Keys), node.InnerText);
        }

        public static void AddFileDialogCommands(SimpleInterpreter sI)
        {
            // Both dialog commands and the obsolete aliases are registered through this single
            // callback.
            FileDialogCommands.RegisterCommands((n, cmd) => sI.AddInterpreterFunctor(n, cmd), sI);
        }
    }

    /// <summary>
    /// extends class SimpleInterpreter by methods that GUI SimpleInterpreter provides
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ExtensionMethods
    {
        /// <summary>
        /// returns sender commonly used for corresponding event handlers
        /// </summary>
        /// <typeparam name="T">expected type</typeparam>
        /// <param name="sI">simple interpreter operates on</param>
        /// <param name="node">xml description of command</param>
        /// <returns>value of sender or null</returns>
        public static T GetSender<T>(this SimpleInterpreter sI, XmlNode node) where T : class
        {
            return sI.CurrentScope.Contents("sender") as T;
        }
        /// <summary>
        /// returns eventargs object commonly used for corresponding event handlers
        /// </summary>
        /// <param name="sI">simple interpreter operates on</param>
        /// <param name="node">xml description of command</param>
        /// <returns>value of eventargs or null</returns>
        public static ViewControllerEventArgs GetEventArgs(this SimpleInterpreter sI, XmlNode node)
        {
            // The "ViewControllerEventArgs" variable takes precedence; "EventArgs" is used only
            // when that one is absent or is another type.
            ViewControllerEventArgs vCEA = sI.CurrentScope.Contents("ViewControllerEventArgs") as ViewControllerEventArgs;
            if (!(vCEA is null))
                return vCEA;
            vCEA = sI.CurrentScope.Contents("EventArgs") as ViewControllerEventArgs;
            return vCEA;
        }
        /// <summary>
        /// returns contextmenu object commonly used for corresponding event handlers
        /// </summary>
        /// <param name="sI">simple interpreter operates on</param>
        /// <param name="node">xml description of command</param>
        /// <returns>value of contextmenu or empty object list</returns>
        public static object GetMenu(this SimpleInterpreter sI, XmlNode node)
        {
            object menu = sI.CurrentScope.Contents("ContextMenu");
            if (!(menu is null)) return menu;
            // An empty list is returned instead of null, so callers can add to it without a null
            // check.
            return new List<object>();
        }
        /// <summary>
        /// converts object to System.Windows.Forms.Control
        /// </summary>
        /// <param name="sI">simple interpreter operates on</param>
        /// <param name="node">xml description of command</param>
        /// <param name="obj"></param>
        /// <returns>converted control</returns>
        public static Control ConvertToControl(this SimpleInterpreter sI,
            XmlNode node, object obj)
        {
            // A Control is returned as is; a string is looked up as a hierarchical name (a leading
            // '|' searches the open forms); anything else yields null.
            if (obj is Control c) return c;
            String s = sI.ConvertToString(obj);
            if (!(s is null)) // convert from string:
                return FindOperations.FirstChildByHierarchicalName(null, s);
            return null;
        }

    }
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class FileDialogCommands
    {
        public static void RegisterCommands(VoidFunctor<string, DocumentedCommand> rF, SimpleInterpreter sI)
        {
            // A creator functor is passed so each run of the command gets a fresh dialog.
            rF("OpenFileDialog", GetFileDialogCommand(() => new OpenFileDialog()));
            rF("SaveFileDialog", GetFileDialogCommand(() => new SaveFileDialog()));

            // support of old commands
            var c = GetSelectedFilesInterpreterFunction(() => new OpenFileDialog());
            // The obsolete commands take only a Filter and return an empty sequence on cancel
            // instead of null.
            c.Obsolete = "Use OpenFileDialog instead";
            rF("GetSelectedFilesFromOpenDialog", c);
            c = GetSelectedFilesInterpreterFunction(() => new SaveFileDialog());
            c.Obsolete = "Use SaveFileDialog instead";
            rF("GetSelectedFilesFromSaveDialog", c);
        }

        public static DocumentedCommand GetFileDialogCommand(Functor<FileDialog> fileDialogCreator)
        {
            var c = new DocumentedCommand("Opens a file dialog.");
            c.LongDescription = "This command will create a new SimpleInterpreter scope defining the variables 'FileName' and 'FileNames' for accessing the dialog's selection.";
            c.AddArgument<String>("As",
                "If 'Functor' return Functor<IEnumerable> that when called opens dialog and returns the selected files. Otherwise the dialog is shown immediately.");
            c.AddRole<XmlNode>("OnDialogResultOk",
                "The command to be exectued, in case DialogResult returned 'DialogResult.Ok'. ");
            c.AddRole<XmlNode>("OnDialogResultCancel",
                "The command to be exectued, in case DialogResult returned 'DialogResult.Cancel'.");
            c.AddArgument<String>("Title", "Title of the dialog");
            c.AddArgument<Boolean>("AddExtension",
            "Specify if extension should be automatically appended");
            c.AddArgument<String>("DefaultExtension",
                "Specify the default extension");
            c.AddArgument<Boolean>("CheckPathExists",
                "Check if the path exists");
            c.AddArgument<Boolean>("CheckFileExists",
                "Check if the file exists");
            c.AddMultiArgument<string>("AddCustomPlace", "Add custom place for dialog");
            c.AddArgument<String>("InitialDirectory",
                "Path of the initial directory");
            c.AddArgument<String>("Filter", "The dialog's filter string.", "An example for a filter: 'Textfiles (.txt)|*.txt|PDF Files (.pdf)|*.pdf'");
            c.SetReturn<IEnumerable<string>>("If 'As' is not 'Functor' return IEnumerable<String> with selected files, null if dialog was canceled");
            c.SetReturn<Functor<IEnumerable<string>>>("if 'As' is 'Functor' return Functor<IEnumerable<String>> that can be called to open dialog and returns selected files, null if dialog was canceled");
            c.AddIndex("File", "Dialog");
            c.SetFullCommandFunctor((sI, node) =>
            {
                // The scope is captured now so a deferred call from a Functor still pushes its
                // scope relative to the scope where the command was interpreted.
                var s = sI.CurrentScope;
                XmlNode roleAction = null;
                XmlNode roleOk = null;
                XmlNode roleCancel = null;
                String roleAs = sI.GetStringAttribute(node, "As");
                String title = sI.GetStringAttribute(node, "Title");
                bool addExtension = sI.GetBoolAttribute(node, "AddExtension", false);
                string defaultExtension = sI.GetStringAttribute(node, "DefaultExtension");
                bool checkPathExists = sI.GetBoolAttribute(node, "CheckPathExists", false);
                bool checkFileExists = sI.GetBoolAttribute(node, "CheckFileExists", false);
                var ce = new List<string>();
                var ce1 = sI.GetStringAttribute(node, "AddCustomPlace");
                // Attribute and child-role values both go into ce, so custom places collect from
                // both rather than one replacing the other.
                if (ce1 != null) ce.Add(ce1);

                String initialDirectory = sI.GetStringAttribute(node, "InitialDirectory");
                String filter = sI.GetStringAttribute(node, "Filter");
                foreach (XmlNode n in node.ChildNodes)
                {
                    // A child role overrides the same-named attribute because it is read after the
                    // attributes; later children override earlier ones.
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "OnDialogResultOk":
                            roleOk = n;
                            break;
                        case "OnDialogResultCancel":
                            roleCancel = n;
                            break;
                        case "As":
                            roleAs = sI.ConvertToString(sI.Interpret(n));
                            break;
                        case "Title":
                            title = sI.ConvertToString(sI.Interpret(n));
                            break;
                        case "AddExtension":
                            addExtension = sI.ConvertToBool(sI.Interpret(n));
                            break;
                        case "DefaultExtension":
                            defaultExtension = sI.ConvertToString(sI.Interpret(n));
                            break;
                        case "CheckPathExists":
                            checkPathExists = sI.ConvertToBool(sI.Interpret(n));
                            break;
                        case "CheckFileExists":
                            checkFileExists = sI.ConvertToBool(sI.Interpret(n));
                            break;
                        case "AddCustomPlace":
                            ce1 = sI.ConvertToString(sI.Interpret(n));
                            if (ce1 != null) ce.Add(ce1);
                            break;
                        case "InitialDirectory":
                            initialDirectory = sI.ConvertToString(sI.Interpret(n));
                            break;
                        case "Filter":
                            filter = sI.ConvertToString(sI.Interpret(n));
                            break;
                        default:
                            sI.Steerer.Error("GetFileDialogCommand: Unexpected child role",
                                sI.GetRoleAttribute(n), n);
                            break;
                    }
                }
                // All settings are captured once here; each call of the functor shows a new dialog
                // with the same options.
                Functor<IEnumerable<string>> dialogFunction = () =>
                {
                    var d = fileDialogCreator();
                    d.AddExtension = addExtension;
                    d.CheckPathExists = checkPathExists;
                    d.CheckFileExists = checkFileExists;
                    foreach (var x in ce)
                        d.CustomPlaces.Add(x);
                    d.DefaultExt = defaultExtension;

                    if (initialDirectory != null)
                        d.InitialDirectory = initialDirectory;
                    d.Filter = filter;
                    if (title != null)
                        d.Title = title;
                    // ShowDialog blocks until the user closes the dialog, so this must run on a UI
                    // thread.
                    DialogResult dR = d.ShowDialog();
                    String[] resultNames = d.FileNames;
                    // Results other than OK and Cancel run no role but still return the file
                    // names.
                    switch (dR)
                    {
                        case DialogResult.OK:
                            roleAction = roleOk;
                            break;
                        case DialogResult.Cancel:
                            roleAction = roleCancel;
                            // Cancel returns null, while FileName is still assigned from the
                            // dialog.
                            resultNames = null;
                            break;
                    }
                    // The pushed scope defines FileName and FileNames for the role command only;
                    // the finally pops it even when the role throws.
                    sI.PushNewScope(s);
                    sI.AssignVariable("FileName", d.FileName);
                    sI.AssignVariable("FileNames", resultNames);
                    try
                    {
                        if (roleAction != null)
                            sI.Interpret(roleAction);
                    }
                    finally
                    {
                        sI.PopScope();
                    }

                    return resultNames;

                };

                // "Functor" defers the dialog until the caller invokes the returned functor; any
                // other value, or none, shows it now.
                if (roleAs == "Functor")
                    return dialogFunction;
                return dialogFunction();


            });
            return c;
        }

        public static DocumentedCommand GetSelectedFilesInterpreterFunction(Functor<FileDialog> fileDialogCreator)
        {
            var c = new DocumentedCommand("Opens a file dialog and returns the selection made by the user.");
            c.AddArgument<String>("Filter", "The dialog's filter string.");
            c.AddIndex("File", "Dialog");
            c.SetFullCommandFunctor((sI, node) =>
            {

                var d = fileDialogCreator();
                d.Filter = sI.GetStringAttribute(node, "Filter");
                if (d.ShowDialog() == DialogResult.OK)
                    return d.FileNames;
                return Enumerable.Empty<string>();
            }
            );
            return c;
        }
    }
    /// <summary>
    /// class offers methods adding functions to find instances
    /// of specified controls or invoking properties of it
    /// and executes it
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Find
    {
        #region Public i/f

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="sI">SimpleInterpreter to add commands to</param>
        public Find(SimpleInterpreter sI)
        {
            m_SimpleInterpreter = sI;
        }

        /// <summary>
        /// returns the documented FindControl command which is interpreted by InterpretFindControl
        /// </summary>
        /// <returns>documented FindControl command</returns>
        public DocumentedCommand GetFindControlDocumentedCommand()
        {
            var c = new DocumentedCommand("Find control by hierarchical name");
            c.AddArgument<Control>("BaseControl",
                "Control to start search from");
            c.AddArgument<Boolean>("All",
                "If true return all controls matching name, othwise only first (default is false)");
            c.AddArgument<String>("HierarchicalName",
                "Hierarchical name used to search control");
            c.AddArgument<String>("Name",
                "Name used to search control");
            c.SetReturn<Control>("Control found by specified name");
            c.AddIndex("Control", "Find", "Hierarchical name");
            c.SetFullCommandFunctor(InterpretFindControl);
            return c;
        }
        /// <summary>
        /// interprets FindControl command,
        /// i.e. searches specified control and returns it
        /// takes arguments:
        ///     BaseControl as control, start control for search, optional
        ///     HierarchicalName as string, name of control, optional
        ///     Name as sting, another way of name
        ///     All as bool, optional, if true return all matches on name, otherwise only first match is returned
        /// </summary>
        /// <param name="sI">SimpleInterpreter to be operated on</param>
        /// <param name="node">XmlNode specifying the function to be called</param>
        /// <returns>returns found control, else null</returns>
        public object InterpretFindControl(SimpleInterpreter sI, XmlNode node)
        {
            // The base control is read as a string attribute and converted; a child with role
            // BaseControl replaces it.
            Control bC = sI.ConvertToControl(node, m_SimpleInterpreter.GetStringAttribute(node, "BaseControl"));
            bool all = sI.GetBoolAttribute(node, "All", false);
            String name = sI.GetStringAttribute(node, "HierarchicalName");
            string nameArg = sI.GetStringAttribute(node, "Name");
            foreach (XmlNode cnode in node.ChildNodes)
            {
                // Every child is interpreted before its role is checked, so unknown roles still
                // run before the error is reported.
                object value = sI.Interpret(cnode);
                switch (sI.GetRoleAttribute(cnode))
                {
                    case "BaseControl":
                        bC = sI.ConvertToControl(cnode, value);
                        break;
                    case "All":
                        all = sI.ConvertToBool(value);
                        break;
                    case "HierarchicalName":
                        name = sI.ConvertToString(value);
                        break;
                    case "Name":
                        nameArg = sI.ConvertToString(value);
                        break;
                    default:
                        sI.Steerer.Error("InterpretFindControl: Unexpected child role", sI.GetRoleAttribute(cnode), cnode);
                        break;
                }
            }
            // With neither name given nothing is searched and null is returned.
            if (nameArg == null && name == null)
                return null;
            else if (all)
            {
                CollectAllVisitor<Control> r = new CollectAllVisitor<Control>();
                // HierarchicalName takes precedence over Name when both are given.
                if (name != null)
                    FindOperations.ChildrenByHierarchicalName(bC, name, r);
                else
                    FindOperations.ChildrenByName(bC, nameArg, r);
                // With All set the result is the collected list, which may be empty; otherwise a
                // single control or null.
                return r.Elements;
            }
            else
            {
                if (name != null)
                    return FindOperations.FirstChildByHierarchicalName(bC, name);
                else
                    return FindOperations.FirstChildByName(bC, nameArg);
            }
        }

        /// <summary>
        /// this function is intended to execute PerformClick on a member button within a dialog.
        /// It retrieves a valid control (see Find) and tries to convert it to a button (otherwise
        /// does nothing)
        /// </summary>
        /// <param name="sI">simple interpreter to operate on</param>
        /// <param name="node">node describes operation to be executed by interpreter</param>
        /// <returns></returns>
        public object InterpretPerformButtonClick(SimpleInterpreter sI, XmlNode node)
        {
            object r = InterpretFindControl(sI, node);
            // Anything found that is not a Button is ignored without an error.
            Button button = r as Button;
            if (button != null)
            {
                Delegate d = new Functor<object>(() =>
                {
                    button.PerformClick();
                    return null;
                });
                // Invoke runs PerformClick on the thread that owns the button and waits for it to
                // finish.
                button.Invoke(d);

            }
            return null;
        }

        /// <summary>
        /// function is intened to generate key input sequences inside a test. It takes as an argument several strings
        /// which are the parameters for the execution of System.Windows.Forms.SendKeys.SendWait()
        /// </summary>
        /// <param name="sI">simple interpreter to operate on</param>
        /// <param name="node">xml description of command</param>
        /// <returns></returns>
        public object InterpretSendKeys(SimpleInterpreter sI, XmlNode node)
        {
            // Only string results are sent; other child values are skipped. SendWait waits until
            // the target has processed the keys.
            foreach (object o in sI.GetInterpretAllChildren(node))
            {
                String s = o as String;
                if (s != null)
                {
                    SendKeys.SendWait(s);
                }
            }
            return null;
        }
        public object InterpretFlushEvents(SimpleInterpreter sI, XmlNode node)
        {
            // Processes all pending Windows messages so earlier input takes effect before the
            // script goes on.
            SendKeys.Flush();
            return null;
        }
        /// <summary>
        /// adds event handler to control
        /// </summary>
        /// <param name="ctrl">control to add event to</param>
        /// <param name="eventName">name of event</param>
        /// <param name="eventHandler">handler for event</param>
        public void AddEvent(Control ctrl, string eventName, EventHandler eventHandler)
        {
            System.Reflection.EventInfo evInfo = ctrl.GetType().GetEvent(eventName);
            // An event name the control's type does not declare is ignored without an error.
            if (evInfo == null)
                return;
            evInfo.AddEventHandler(ctrl, eventHandler);
        }
        #endregion

        #region Private Aspects

        SimpleInterpreter m_SimpleInterpreter;

        #endregion
    }
}
