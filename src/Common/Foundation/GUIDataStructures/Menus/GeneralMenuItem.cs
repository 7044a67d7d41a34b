using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIDataStructures.Menus
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    using JetBrains.Annotations;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Containers;
    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using torneTec.Common.Foundation.GUIDataStructures.Misc;
    using torneTec.Common.Foundation.GUIInterfaces;
    using Misc;

    /// <summary>
    /// Wrapper for <see cref="ToolStripMenuItem"/>.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    /// <exception cref="Exception">
    /// <see cref="GeneralMenuItem(string, string, string, IEnumerable, VoidFunctor{GeneralMenuItem})"/>: See <see cref="CalcMenuText(string, string, string, IEnumerable)"/>
    /// </exception>
    [ComVisible(false)]
    public class GeneralMenuItem : ToolStripMenuItem
    {
        #region Type constants

        /// <summary>
        /// The localization value.
        /// </summary>
        private const string LocalizationValueType = "MenuItem";

        #endregion

        /// <summary>
        /// Storage of <see cref="BusyFunctor"/>.
        /// </summary>
        private static Functor<GeneralMenuItem, IDisposable>? m_BusyFunctor;

        /// <summary>
        /// A functor that returns a busy indicator while a menu item action gets executed.  Usually, the functor returns a
        /// disposable object that resets the mouse pointer to its original form when disposed of.
        /// </summary>
        /// <remarks>
        /// <see cref="BusyFunctor"/> can be set to <c>null</c> in which case the default functor, returning an object that has no
        /// effect when disposed of, is used.
        /// </remarks>
        /// <threadsafety static="false" instance="true"/>
        public static Functor<GeneralMenuItem, IDisposable> BusyFunctor
        {
            get
            {
                return m_BusyFunctor;
            }
            set
            {
                m_BusyFunctor = value;
            }
        }

        /// <summary>
        /// Returns the result of applying the <see cref="BusyFunctor"/>.
        /// </summary>
        /// <param name="gMI">The menu item which execution is going to be indicated as "busy".</param>
        /// <returns>The result of applying the <see cref="BusyFunctor"/>.</returns>
        private static IDisposable GetBusy([NotNull] GeneralMenuItem gMI)
        {
            Functor<GeneralMenuItem, IDisposable> a = BusyFunctor;
            // A null functor yields an object whose disposal does nothing, so callers can always
            // wrap work in a using block.
            return ((a != null) ? a(gMI) : new DisposableBase());
        }

        /// <summary>
        /// Lets mouse pointer indicate that menu item is executed.
        /// </summary>
        /// <param name="gMI">The menu item which execution is going to be indicated as "busy".</param>
        /// <returns>object that resetst mouse pointer when disposed.</returns>
        public static IDisposable ShowStandardWaitCursor(GeneralMenuItem gMI)
        {
            // The cursor in effect before the action is captured here so that disposal restores it
            // rather than forcing the default arrow.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            DisposableBase dBase = new DisposableBase();
            // The restore runs only when the returned object is disposed; a caller that never
            // disposes it leaves the wait cursor showing.
            dBase.DisposeEvent += (sender, e) => { Cursor.Current = oldCursor; };
            return dBase;
        }

        /// <summary>
        /// Storage of <see cref="LicenseAvailableFunctor"/>.
        /// </summary>
        private static Functor<GeneralMenuItem, bool>? m_LicenseAvailableFunctor;

        /// <summary>
        /// A functor that determines whether the functionality triggered by a <see cref="GeneralMenuItem"/> is available due
        /// to a license.
        /// </summary>
        /// <remarks>
        /// <see cref="LicenseAvailableFunctor"/> can be set to <c>null</c> in which case the
        /// constructed <see cref="GeneralMenuItem"/>s are nevertheless enabled.  Since this might have undesired side effects
        /// it is recommended to always set the <see cref="LicenseAvailableFunctor"/> after application initialization.
        ///
        /// If <see cref="LicenseAvailableFunctor"/> applied <see cref="GeneralMenuItem"/> returns <c>false</c> via <see
        /// cref="LicenseAvailable"/> the menu item's <see cref="ToolStripMenuItem.Click "/> event will not be raised.  For that
        /// reason it is recommended that each methods that is connected to the <see cref="ToolStripMenuItem.Click "/> event is
        /// guarded by <see cref="LicenseAvailable(GeneralMenuItem)"/> since the methods may be called directly by other
        /// functionality of the application.
        /// </remarks>
        /// <threadsafety static="false" instance="true"/>
        public static Functor<GeneralMenuItem, bool> LicenseAvailableFunctor
        {
            get
            {
                return m_LicenseAvailableFunctor;
            }
            set
            {
                m_LicenseAvailableFunctor = value;
            }
        }

        /// <summary>
        /// Returns the result of applying the <see cref="LicenseAvailableFunctor"/>.
        /// </summary>
        /// <param name="tSI">The menu item which functionality is due to the question whether a license is available.</param>
        /// <returns>The result of applying the <see cref="LicenseAvailableFunctor"/>.</returns>
        public static bool LicenseAvailable(GeneralMenuItem tSI)
        {
            Functor<GeneralMenuItem, bool> f = LicenseAvailableFunctor;
            // With no functor set every item counts as licensed, so Click handlers run without any
            // license check.
            return (f != null) ? f(tSI) : true;
        }

        /// <summary>
        /// Converts arbitrary <see cref="IEnumerable"/> objects to a set of strings.
        /// </summary>
        /// <param name="eN">(usually strings)  If <c>null</c> <c>null</c> is returned.</param>
        /// <returns>A collection of strings where each element is the result of applying <see cref="object.ToString()"/> to an
        /// element of <paramref name="eN"/> (<c>null</c> if the member of <paramref name="eN"/> is <c>null</c>).  If <paramref
        /// name="eN"/> is <c>null</c> <c>null</c> is returned.</returns>
        [CanBeNull]
        private static ICollection<string> Convert([CanBeNull] IEnumerable eN)
        {
            // A null input gives null rather than an empty list, so callers can tell "no
            // arguments" apart from "empty arguments".
            if (eN == null)
            {
                return null;
            }
            else
            {
                List<string> collection = new List<string>();

                foreach (object o in eN)
                {
                    // Null members are kept as null entries instead of being skipped, so positions
                    // still match the source sequence.
                    if (o == null)
                    {
                        collection.Add(null);
                    }
                    else
                    {
                        collection.Add(o.ToString());
                    }
                }

                return collection;
            }
        }

        /// <summary>
        /// Returns a concatenation of a given string with a collection of strings.
        /// </summary>
        /// <param name="text">The main text.</param>
        /// <param name="addTexts">Strings that are appended to <paramref name="text"/>.  Allowed to be <c>null</c> or empty.</param>
        /// <returns>The concatenation of <paramref name="text"/> and <paramref name="addTexts"/>.</returns>
        [NotNull]
        public static string ConcatStrings([NotNull] string text, [CanBeNull] ICollection<string> addTexts)
        {
            // Both null and an empty collection return text itself, without building a new string.
            if (addTexts == null || addTexts.Count == 0)
            {
                return text;
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(text);

                foreach (string str in addTexts)
                {
                    sb.Append(str);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns the text to be used as text for menu items.
        /// </summary>
        /// <param name="text">The general menu items text.</param>
        /// <param name="staticEnv">Value of the static localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="dynEnv">Value of the dynamic localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="addTexts">Strings that are appended to <paramref name="text"/>.  Allowed to be <c>null</c> or empty.</param>
        /// <returns>The text used for the menu item.</returns>
        /// <exception cref="Exception">
        /// If <see cref="SetCalcMenuTextFunctor(Functor{string,string,string,IEnumerable,string})"/> has been called and <paramref
        /// name="addTexts"/> does not match the input arguments expected by the functor.
        /// </exception>
        /// <seealso cref="SetCalcMenuTextFunctor(Functor{string,string,string,IEnumerable,string})"/>
        public static string? CalcMenuText(
            string text, [CanBeNull] string? staticEnv, [CanBeNull] string? dynEnv, [CanBeNull] IEnumerable addTexts)
        {
            // A custom functor replaces the localization lookup entirely; addTexts goes to it
            // unchanged, including null.
            Functor<string, string?, string?, IEnumerable, string?>? f = GetCalcMenuTextFunctor();

            if (f != null)
            {
                return f(text, staticEnv, dynEnv, addTexts);
            }

            object[] arguments;

            // Null becomes an empty argument array, so localization is always given an array,
            // never null.
            if (addTexts == null)
            {
                arguments = new object[] { };
            }
            else
            {
                // The array is sized from Count1() before the enumeration, so addTexts must give
                // the same number of items on both passes or the index overruns.
                arguments = new object[(int)addTexts.Count1()];
                int index = 0;

                foreach (object o in addTexts)
                {
                    arguments[index++] = o;
                }
            }

            // A localized value that is not a string yields null through the as-cast, and that
            // null becomes the menu text.
            return Localization.LocalizeTyped(
                       text,
                       LocalizationValueType,
                       staticEnv,
                       dynEnv,
                       Localization.MenuTextProperty,
                       arguments) as
                   string;
        }

        /// <summary>
        /// Returns the image to be used as icon for menu items.
        /// </summary>
        /// <param name="gMI">The general menu item which icon is to be determined.</param>
        /// <param name="addObjects">Objects that are taken into account when calculating the menu item's image.</param>
        /// <returns>The image used for the menu item or <c>null</c> if the default should be used.</returns>
        /// <exception cref="Exception">
        /// Only if <see cref="SetCalcMenuImageFunctor(Functor{GeneralMenuItem,IEnumerable,Image})"/> has been called: If <paramref
        /// name="addObjects"/> does not match the input arguments expected by the functor.
        /// </exception>
        /// <seealso cref="SetCalcMenuImageFunctor(Functor{GeneralMenuItem,IEnumerable,Image})"/>
        public static Image? CalcMenuImage([NotNull] GeneralMenuItem gMI, [CanBeNull] IEnumerable addObjects)
        {
            Functor<GeneralMenuItem, IEnumerable, Image?>? f = GetCalcMenuImageFunctor();

            // A custom functor replaces the localization lookup; addObjects goes to it unchanged,
            // including null.
            if (f != null)
            {
                return f(gMI, addObjects);
            }

            if (addObjects == null)
            {
                // Null is replaced by an empty sequence, so the copy below can enumerate it
                // without a null check.
                addObjects = new string[] { };
            }

            IList addObjectsCopy = new List<object>();

            foreach (object o in addObjects)
            {
                addObjectsCopy.Add(o);
            }

            string? a = gMI.OriginalText;

            object? imageObject = Localization.LocalizeTyped(a, LocalizationValueType, gMI.StaticEnv, gMI.DynamicEnv,
                                                             Localization.MenuIconProperty, addObjectsCopy);

            // No localized icon keeps the image the item already has, for example one set by the
            // defaults setter.
            if (imageObject == null)
            {
                return gMI.Image;
            }

            string? text = imageObject as string;

            // When the icon lookup just echoes the key back, no icon is configured for it, so the
            // current image is kept.
            if (gMI.OriginalText == text)
            {
                return gMI.Image;
            }

            Image? image = imageObject as Image;

            // A ready Image is used as it is; only other types go through ImageConverter.
            if (image != null)
            {
                return image;
            }

            ImageConverter imageConverter = new ImageConverter();

            // A value that ImageConverter cannot handle gives null, which means the default image,
            // rather than an exception.
            if (!imageConverter.CanConvertFrom(imageObject.GetType()))
            {
                return null;
            }

            return imageConverter.ConvertFrom(imageObject) as Image;
        }

        /// <summary>
        /// A <see cref="Functor"/> that is used to calculate the text for a <see cref="GeneralMenuItem"/>.
        /// </summary>
        private static Functor<string, string?, string?, ICollection<string>, string?>? s_CalcMenuTextFunctor;

        private static Functor<string, string?, string?, IEnumerable, string?>? s_CalcMenuTextFunctor1;

        /// <summary>
        /// A <see cref="Functor"/> that is used to calculate the image for a <see cref="GeneralMenuItem"/>.
        /// </summary>
        private static Functor<GeneralMenuItem, ICollection<string>, Image>? s_CalcMenuImageFunctor;

        private static Functor<GeneralMenuItem, IEnumerable, Image?>? s_CalcMenuImageFunctor1;

        /// <summary>
        /// Sets a new functor that is used when text for menu items shall be calculated.
        /// </summary>
        /// <param name="f">The functor that is to be applied for calculation of texts for menu items.  Allowed to be <c>null</c>.</param>
        /// <remarks>
        /// The previous <see cref="CalcMenuTextFunctor"/> is replaced.  As a side effect, a previously set functor is
        /// removed and replaced by <paramref name="f"/>.
        /// </remarks>
        /// <seealso cref="CalcMenuText(string, string, string, IEnumerable)"/>
        public static void SetCalcMenuTextFunctor(Functor<string, string?, string?, IEnumerable, string?>? f)
        {
            // Setting a functor also clears the older collection-typed field, so only the
            // IEnumerable-typed functor stays active.
            s_CalcMenuTextFunctor = null;
            s_CalcMenuTextFunctor1 = f;
        }

        /// <summary>
        /// Returns the <see cref="CalcMenuTextFunctor"/>.
        /// </summary>
        [CanBeNull]
        private static Functor<string, string?, string?, IEnumerable, string?>? GetCalcMenuTextFunctor()
        {
            // Only the IEnumerable-typed field is read; s_CalcMenuTextFunctor never takes part in
            // the lookup.
            return s_CalcMenuTextFunctor1;
        }

        /// <summary>
        /// Sets a new functor that is used when images for menu items shall be calculated.
        /// </summary>
        /// <param name="f">The functor that is to be applied for calculation of images for menu items.  Allowed to be <c>null</c>.</param>
        /// <remarks>
        /// The previous <see cref="CalcMenuImageFunctor"/> is replaced.  As a side effect, a previously set functor is
        /// removed and replaced by <paramref name="f"/>.
        /// </remarks>
        /// <seealso cref="CalcMenuImage(GeneralMenuItem, IEnumerable)"/>
        public static void SetCalcMenuImageFunctor(Functor<GeneralMenuItem, IEnumerable, Image?>? f)
        {
            s_CalcMenuImageFunctor1 = f;
        }

        /// <summary>
        /// Returns the <see cref="CalcMenuImageFunctor"/>.
        /// </summary>
        [CanBeNull]
        public static Functor<GeneralMenuItem, IEnumerable, Image?>? GetCalcMenuImageFunctor()
        {
            return s_CalcMenuImageFunctor1;
        }

        /// <summary>
        /// Determines whether a <see cref="GeneralMenuItem"/>'s code is executed in a seperate thread.
        /// </summary>
        /// <param name="gMI">ma menu item.</param>
        /// <returns><c>True</c> only when the localization functor returns <c>true</c>.</returns>
        public static bool CalcMenuExecuteInThread(GeneralMenuItem gMI)
        {
            object? executeInThreadObject = Localization.LocalizeTyped(gMI.OriginalText, LocalizationValueType, gMI.StaticEnv,
                                                                       gMI.DynamicEnv, "ExecuteInThread");

            // Only a value that is a real bool counts; a missing value or one of another type,
            // such as the string "true", means the action runs on the calling thread.
            if ((executeInThreadObject == null) || (executeInThreadObject.GetType() != typeof(bool)))
            {
                return false;
            }

            return (bool)executeInThreadObject;
        }

        #region Translated Events

        /// <summary>
        /// Wrapper for simplified construction.
        /// </summary>
        private static EventWrapper<GeneralMenuItem, GeneralMenuItem.ConstructionEventArgs> m_Constructed;

        /// <summary>
        /// Fired after construction of a new object of <see cref="GeneralMenuItem"/>.
        /// </summary>
        public static event VoidFunctor<GeneralMenuItem, ConstructionEventArgs> Constructed
        {
            add
            {
                m_Constructed.Event += value;
            }
            remove
            {
                m_Constructed.Event -= value;
            }
        }

        /// <summary>
        /// Storage of <see cref="ShowHelpFunctor"/>.
        /// </summary>
        private static VoidFunctor<GeneralMenuItem>? s_ShowHelpFunctor;

        /// <summary>
        /// A functor that displays the help dialog box.
        /// </summary>
        /// <remarks>
        /// Might be <c>null</c> in which case no help is offered.
        /// </remarks>
        /// <threadsafety static="true" instance="false"/>
        public static VoidFunctor<GeneralMenuItem>? ShowHelpFunctor
        {
            get
            {
                return s_ShowHelpFunctor;
            }
            set
            {
                s_ShowHelpFunctor = value;
            }
        }

        #endregion

        #region Logging
        /// <summary>
        /// A <see cref="VoidFunctor"/> that is used to log creation of <see cref="GeneralMenuItem"/>s.
        /// </summary>
        public static VoidFunctor<GeneralMenuItem>? LogCreationFunctor = null;

        /// <summary>
        /// Logs creation.
        /// </summary>
        private static void LogCreation(GeneralMenuItem mI)
        {
            // Logging is optional; without a functor, creating an item has no logging side effect.
            if (LogCreationFunctor == null)
            {
                return;
            }

            LogCreationFunctor(mI);
        }

        private static readonly string ElapsedTimeName = "ElapsedTime";

        private static readonly string UserTimeName = "UserTime";

        private static readonly string PrivilegedTimeName = "PrivilegedTime";

        /// <summary>
        /// A <see cref="VoidFunctor"/> that is called when a <see cref="GeneralMenuItem"/> is executed.
        /// </summary>
        private static VoidFunctor<GeneralMenuItem, IFunction<string, TimeSpan>>? s_MenuItemExecutedFunctor;

        /// <summary>
        /// Sets a new functor that is applied when a <see cref="GeneralMenuItem"/> has been selected.
        /// </summary>
        /// <param name="f">A functor having two arguments.  Its first is bound to a <see
        /// cref="GeneralMenuItem"/> that has been selected by the user.  Its second argument is bound to the elapsed time that
        /// was needed by methods attached to the <see cref="ToolStripItem.Click"/> delegate of the menu item expressed as a <see
        /// cref="TimeSpan"/>.</param>
        /// <threadsafety static="true" instance="false"/>
        public static void SetMenuItemExecutedFunctor(VoidFunctor<GeneralMenuItem, IFunction<string, TimeSpan>> f)
        {
            s_MenuItemExecutedFunctor = f;
        }

        /// <summary>
        /// Sets a new functor that is applied when a <see cref="GeneralMenuItem"/> has been selected.
        /// </summary>
        /// <param name="f">A functor having a single argument which is bound to the elapsed time that was needed by methods
        /// attached to the <see cref="ToolStripItem.Click"/> delegate of the menu item expressed as a <see cref="TimeSpan"/>.</param>
        /// <threadsafety static="true" instance="false"/>
        public static void SetMenuItemExecutedFunctor([CanBeNull] VoidFunctor<GeneralMenuItem, TimeSpan>? f)
        {
            if (f == null)
            {
                s_MenuItemExecutedFunctor = null;
                return;
            }

            // Adapts the single-argument form by passing on only the elapsed time; user and
            // privileged times are dropped.
            SetMenuItemExecutedFunctor((gM, times) => { f(gM, times.Apply(ElapsedTimeName)); });
        }

        /// <summary>
        /// Handles a <see cref="GeneralMenuItem"/> being selected.
        /// </summary>
        /// <param name="mI">The menu item that has been selected.</param>
        /// <param name="times">The measured times.</param>
        private static void MenuItemExecuted(GeneralMenuItem mI, IFunction<string, TimeSpan> times)
        {
            // The field is copied to a local first, so a concurrent reset to null between the
            // check and the call cannot cause a null call.
            VoidFunctor<GeneralMenuItem, IFunction<string, TimeSpan>>? f = s_MenuItemExecutedFunctor;

            if (f == null)
            {
                return;
            }

            f(mI, times);
        }

        #endregion

        #region Translation of the event "Click"

        /// <summary>
        /// Translates the event.
        ///
        /// The issue is that, when an event is to be forwarded, an event handler has to be connected to the source of the
        /// event.  Internally event handlers are managed to be able to remove them from the event; also event handlers which
        /// call other event handlers.  Therefore there is no way to know how to remove one particular event handler that was
        /// constructed when attaching to the source once it has replaced a constructed event handler that was added previously.
        /// To solve the issue, one needs to book-keep attached event handlers.
        /// </summary>
        private ExtendedDictionary<EventHandler, EventHandler> m_ClickEventHandlerTranslator =
            new ExtendedDictionary<EventHandler, EventHandler>();

        /// <summary>
        /// Added to forward event call.
        ///
        /// Must be called when overriding.
        /// </summary>
        /// <remarks>
        /// Even a non singleton event handler is not allowed to be added twice.
        /// </remarks>
        public new event EventHandler Click
        {
            add
            {
                // Get matching event handler.
                EventHandler? newEventHandler = m_ClickEventHandlerTranslator[value];

                // Check result.
                if (newEventHandler != null)
                {
                    // Each handler delegate maps to exactly one wrapper, so adding the same
                    // delegate twice is rejected instead of running it twice per click.
                    throw new Exception("The same event has already been registered");
                }

                // The timer name is fixed when the handler is added, from the key and environments
                // as they are at that moment.
                string timerName = m_OriginalText + "/" + m_StaticEnv + "/" + m_DynEnv;

                // Construct event handler to be added.
                newEventHandler = (sender, e) =>
                {
                    // An unlicensed click returns before any timing, busy cursor or callback, so
                    // no execution is reported for it.
                    if (!LicenseAvailable(this))
                    {
                        return;
                    }

                    StopwatchExtended s = new StopwatchExtended("GeneralMenuItem(" + m_OriginalText + "/" + m_StaticEnv + "/" + m_DynEnv + ")");

                    DSPerformanceTimer.StartTimer(timerName);

                    s.Start();

                    // The busy indicator covers only the handler itself; the timing bookkeeping
                    // after it runs with the normal cursor.
                    using (GetBusy(this))
                    {
                        if (CalcMenuExecuteInThread(this))
                        {
                            // Threaded execution is chosen per click from localization, so the
                            // same item can switch modes without being rebuilt.
                            Misc.ProcessHelper.RunWithRespondingApplication(() => { value.Invoke(sender, e); });
                        }
                        else
                        {
                            value(sender, e);
                        }
                    }

                    // If the handler throws, the stopwatch, the performance timer and the executed
                    // callback below are all skipped.
                    s.Stop();

                    DSPerformanceTimer.StopTimer(timerName);

                    // Keys are ElapsedTimeName, UserTimeName and PrivilegedTimeName; the adapter
                    // for the single-argument functor reads only the elapsed entry.
                    ExtendedDictionary<string, TimeSpan> files = new ExtendedDictionary<string, TimeSpan>();

                    files[ElapsedTimeName] = s.Elapsed;
                    files[UserTimeName] = s.ElapsedUserTime;
                    files[PrivilegedTimeName] = s.ElapsedPriviledgedTime;

                    MenuItemExecuted(this, files);

                    StopwatchExtended.WriteInformationDefault(s);
                };

                // Book-keeping of the event handler.
                m_ClickEventHandlerTranslator[value] = newEventHandler;

                // Only the wrapper goes to the base event, so the base Click never calls the raw
                // handler directly.
                base.Click += newEventHandler;
            }

            remove
            {
                // Get matching event handler.
                EventHandler? newEventHandler = m_ClickEventHandlerTranslator[value];

                // Check result.
                if (newEventHandler == null)
                {
                    // Removing a handler that was never added throws, unlike the silent no-op of
                    // ordinary C# events.
                    throw new Exception("Event has not been registered");
                }

                // Book-keeping: Remove constructed event handler.
                m_ClickEventHandlerTranslator.Remove(value);

                base.Click -= newEventHandler;
            }
        }

        /// <summary>
        /// Raises events that previously have been handed to <see cref="Click"/>.
        /// </summary>
        /// <param name="sender">See <see cref="EventHandler"/>.</param>
        /// <param name="e">See <see cref="EventHandler"/>.</param>
        /// <remarks>
        /// The program is expected to be overridden when <see cref="ToolStripItem.OnClick"/> is supposed to call anything than
        /// the event handlers that are already registered via <see cref="Click"/> (in which case the program must not be
        /// overridden).
        /// </remarks>
        public void RaiseClickEvent(object? sender, EventArgs? e)
        {
            // Handlers are called through their wrappers, so a programmatic raise goes through the
            // same license check, busy cursor and timing as a real click.
            foreach (EventHandler dummy in m_ClickEventHandlerTranslator.Keys)
            {
                // Get constructed event handler.
                EventHandler? newEventHandler = m_ClickEventHandlerTranslator[dummy];

                if (newEventHandler == null)
                {
                    continue;
                }

                // Call constructed event handler.
                newEventHandler(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Storage of <see cref="EnabledFunctor"/>.
        /// </summary>
        private Functor<bool>? m_EnabledFunctor;

        /// <summary>
        /// Storage of <see cref="CheckedFunctor"/>.
        /// </summary>
        private Functor<bool>? m_CheckedFunctor;

        /// <summary>
        /// Storage of <see cref="DropDownItemsFunctor"/>.
        /// </summary>
        private VoidFunctor<GeneralMenuItem>? m_DropDownItemsFunctor;

        /// <summary>
        /// A <see cref="Functor{TResult}"/> that determines whether the enabled state of the
        /// <see cref="GeneralMenuItem"/>.
        /// </summary>
        /// <remarks>
        /// Can be <c>null</c>.  In that case no modifications are performed to the enabled state.  If the property is set to non-null
        /// then the <see cref="GeneralMenuItem.Enabled"/> property is set to the return value returned by the functor otherwise.
        /// </remarks>
        public Functor<bool>? EnabledFunctor
        {
            get
            {
                return m_EnabledFunctor;
            }
            set
            {
                m_EnabledFunctor = value;

                // Apply functor...
                if (value != null)
                {
                    // ...and set result.
                    Enabled = value();
                }
            }
        }

        /// <summary>
        /// A <see cref="Functor{TResult}"/> that determines whether the <see cref="ToolStripMenuItem.Checked"/> property of the
        /// <see cref="GeneralMenuItem"/> should be set or not.
        /// </summary>
        public Functor<bool>? CheckedFunctor
        {
            get
            {
                return m_CheckedFunctor;
            }
            set
            {
                m_CheckedFunctor = value;

                // Apply functor...
                if (value != null)
                {
                    // ...and set result.
                    Checked = value();
                }
            }
        }

        /// <summary>
        /// A <see cref="VoidFunctor"/> that is used to generate the sub menu items of a menu item.
        /// </summary>
        /// <remarks>If <c>null</c> the item is a normal <see cref="ToolStripMenuItem"/>.  Otherwise the item is <see
        /// cref="IsDropDownMenu"/>.
        /// </remarks>
        /// <threadsafety static="false" instance="true"/>
        public VoidFunctor<GeneralMenuItem>? DropDownItemsFunctor
        {
            get
            {
                return m_DropDownItemsFunctor;
            }
            set
            {
                m_DropDownItemsFunctor = value;

                // Clearing the functor disposes every existing sub item, not only detaching it, so
                // sub items must not be reused elsewhere afterwards.
                if (m_DropDownItemsFunctor == null)
                {
                    // The items are copied into a separate list before disposal, since disposing
                    // them can change DropDownItems during the loop.
                    IList<ToolStripItem> toBeDisposed = new List<ToolStripItem>(WrapTypelessEnumerable<ToolStripItem>.Create(DropDownItems));
                    foreach (ToolStripItem tS in toBeDisposed)
                    {
                        tS.Dispose();
                    }
                    toBeDisposed.Clear();
                    DropDownItems.Clear();
                }
                else
                {
                    // A placeholder entry is added so that the arrow shows and DropDownOpening
                    // fires; the opening handler clears it before building the real items.
                    DropDown = MenuHelper.CreateContextMenuStrip(false);
                    GeneralMenuItem dG = new GeneralMenuItem("DummyItem", "Foundation.GUIDataStructures.GeneralMenuItem", "");
                    MenuHelper.AddMenuItem(this, dG);
                }
            }
        }


        private string m_OriginalText;

        /// <summary>
        /// The localization text that was used to construct this <see cref="GeneralMenuItem"/>.
        /// </summary>
        public string OriginalText
        {
            get
            {
                return m_OriginalText;
            }
        }

        private string m_StaticEnv;

        /// <summary>
        /// The localization static environment that was used to construct this <see cref="GeneralMenuItem"/>.
        /// </summary>
        public string StaticEnv
        {
            get
            {
                return m_StaticEnv;
            }
        }

        private string m_DynEnv;

        /// <summary>
        /// The localization dynamic environment that was used to construct this <see cref="GeneralMenuItem"/>.
        /// </summary>
        public string DynamicEnv
        {
            get
            {
                return m_DynEnv;
            }
        }

        /// <summary>
        /// Whether the book-keeping of this item has already been released.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// The running number of this item used for book-keeping.
        /// </summary>
        private int m_ID;

        #region Shortcut adjusters

        /// <summary>
        /// A functor that is applied after construction of an object assuming that <paramref name="addObjects"/> is being
        /// taken into account when setting <see cref="ToolStripMenuItem.ShortcutKeys"/>.  If <c>null</c> no adjustment is made
        /// to the default <see cref="ToolStripMenuItem.ShortcutKeys"/> determined by the constructor.
        /// </summary>
        public static VoidFunctor<GeneralMenuItem, IEnumerable>? ShortCutAdjuster { get; set; }

        /// <summary>
        /// Calls <see cref="ShortCutAdjuster"/>.
        /// </summary>
        /// <param name="addObjects">Objects that are taken into account when setting the short cut.</param>
        /// <remarks>Called at end of construction.</remarks>
        private void AdjustShortcutSettings(IEnumerable? addObjects)
        {
            if (ShortCutAdjuster != null)
            {
                ShortCutAdjuster(this, addObjects);
            }
        }

        /// <summary>
        /// Default implementation that merely reads <c>ShortCut</c> localization property from <paramref
        /// name="generalMenuItem"/>'s <see cref="OriginalText"/> with respect to <see cref="StaticEnv"/>, <see cref="DynamicEnv"/>
        /// and <paramref name="addObjects"/>.
        /// </summary>
        public static void DefaultShortCutAdjuster(GeneralMenuItem generalMenuItem, IEnumerable? addObjects)
        {
            object? shortCutObject = Localization.LocalizeTyped(
                generalMenuItem.OriginalText, LocalizationValueType,
                generalMenuItem.StaticEnv, generalMenuItem.DynamicEnv,
                "ShortCut", addObjects);

            if (shortCutObject == null)
            {
                return;
            }

            Keys key = (Keys)shortCutObject;

            if (key == Keys.None)
            {
                return;
            }

            generalMenuItem.ShortcutKeys = key;
        }
        #endregion

        /// <summary>
        /// Guards the book-keeping of the existing <see cref="GeneralMenuItem"/>s.
        /// </summary>
        /// <threadsafety static="true" instance="false"/>
        private static object s_LockObject = new object();

        /// <summary>
        /// The number of <see cref="GeneralMenuItem"/>s that exist at the moment.
        /// </summary>
        private static int s_NumberOfExistingMenuItems = 0;

        /// <summary>
        /// The number of <see cref="GeneralMenuItem"/>s that have been created so far.
        /// </summary>
        private static int s_NumberOfCreatedMenuItems = 0;

        /// <summary>
        /// Maps the running number of each existing <see cref="GeneralMenuItem"/> to its identifying text.
        /// </summary>
        private static ExtendedDictionary<int, string> s_IDToText = new ExtendedDictionary<int, string>();

        /// <summary>
        /// The identifying texts of all existing <see cref="GeneralMenuItem"/>s.
        /// </summary>
        private static MultiSet<string> s_ExistingMenuTexts = new MultiSet<string>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Original language dependent text of menu item.</param>
        /// <param name="staticEnv">Value of the static localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="dynEnv">Value of the dynamic localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="addObjects">Dynamic array for completition. Can be <c>null</c>.</param>
        /// <param name="defaultsSetter">A functor that applies default settings if defined.   This is intended to be used for
        /// theming, i.e. uniform handling of default images, colors, cursors, etc.  Does not have to be handled by each and
        /// every element that is derived from <see cref="GeneralMenuItem"/> manually.  When being executed just before
        /// construction the functor might use <see cref="CreatingElementOfType"/> as construction argument which wraps the
        /// actual type of the object that is to be constructed.</param>
        /// <remarks>
        /// Specification is unclear concerning (addObjects == null): Similarly to <see cref="Localization.LocalizeTyped"/>
        /// we here distinguish between no argument and an empty set of arguments.
        /// </remarks>
        /// <exception cref="Exception">
        /// See <see cref="CalcMenuText(string, string, string, IEnumerable)"/>
        /// </exception>
        public GeneralMenuItem(string key, string? staticEnv, string? dynEnv, IEnumerable? addObjects, VoidFunctor<GeneralMenuItem>? defaultsSetter = null)
            : base(CalcMenuText(key, staticEnv, dynEnv, addObjects))
        {
            if (defaultsSetter != null)
            {
                defaultsSetter(this);
            }

            // ID assignment and both registries are updated under one lock, so counts and maps
            // stay consistent across threads.
            lock (s_LockObject)
            {
                ++s_NumberOfExistingMenuItems;

                // IDs come from the created count, which never goes down, so an ID is not given
                // out twice even after items are disposed.
                m_ID = s_NumberOfCreatedMenuItems++;
                // Items with the same key and environments share this text; the multiset keeps one
                // count for each of them.
                string id = key + ":" + staticEnv + ":" + dynEnv;

                s_IDToText[m_ID] = id;
                s_ExistingMenuTexts.Add(id);
            }

            // These fields are set only after the base constructor and the defaults setter have
            // run, so neither can see OriginalText or the environments yet.
            m_OriginalText = key;
            m_StaticEnv = staticEnv;
            m_DynEnv = dynEnv;

            Paint += PaintEventHandler;

            DropDownOpening += (sender, e) =>
            {
                VoidFunctor<GeneralMenuItem>? ddIF = DropDownItemsFunctor;

                if (ddIF == null)
                {
                    return;
                }

                // Sub items are rebuilt on every opening; the old entries are only cleared here,
                // not disposed.
                DropDownItems.Clear();
                ddIF(this);
            };

            AccessibleName = key + "/" + staticEnv + "/" + dynEnv;

            // Count1() enumerates addObjects once more here, in addition to the passes for the
            // text and the image.
            if (addObjects != null && addObjects.Count1() > 0)
            {
                AccessibleName = AccessibleName + ":" + addObjects.ToString("/");
            }

            // The image is computed after the defaults setter, so a themed default image serves as
            // the fallback in CalcMenuImage.
            Image = CalcMenuImage(this, addObjects);

            // The shortcut is set after the text and image, so the adjuster sees the fully
            // localized item.
            AdjustShortcutSettings(addObjects);

            m_Constructed.RaiseEvent(this, new GeneralMenuItem.ConstructionEventArgs(addObjects));

            LogCreation(this);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Original language dependent text of menu item.</param>
        /// <param name="staticEnv">Value of the static localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="dynEnv">Value of the dynamic localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="addTexts">Dynamic text array for completition.</param>
        /// <exception cref="Exception">
        /// See <see cref="CalcMenuText(string, string, string, IEnumerable)"/>
        /// </exception>
        /// <remarks>
        /// If <c>null</c> an empty array will be passed to the other constructor.
        /// </remarks>
        public GeneralMenuItem(string key, string staticEnv, string dynEnv, params string?[] addTexts)
            : this(key, staticEnv, dynEnv, addTexts, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="action">
        /// The constructs <see cref="IAction.Name"/>, <see cref="IAction.StaticEnv"/>, <see
        /// cref="ToolStripItem.Click"/> and <see cref="EnabledFunctor"/> are borrowed from.
        /// </param>
        /// <param name="dynEnv">Value of the dynamic localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="addTexts">Dynamic text array for completition.</param>
        /// <exception cref="Exception">See <see cref="CalcMenuText"/>.</exception>
        /// <exception cref="Exception">
        /// See <see cref="GeneralMenuItem(string, string, string, IEnumerable, VoidFunctor{GeneralMenuItem})"/>.
        /// </exception>
        public GeneralMenuItem(IAction action, string dynEnv, IEnumerable? addTexts, VoidFunctor<GeneralMenuItem>? defaultsSetter = null)
            : this(action.Name, action.StaticEnv, dynEnv, addTexts, defaultsSetter)
        {
            // Enabled state is read again on each Paint, so the action's CanDoOp is asked
            // repeatedly, not only once.
            EnabledFunctor = () => { return action.CanDoOp(dynEnv); };
            // This goes through the overridden Click, so the action gets the license check, busy
            // cursor and timing.
            Click += (a, b) => { action.DoOp(dynEnv); };

            // Disable help.
            QueryAccessibilityHelp += (a, b) => { };
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="guiAction">The action the menu item is borrowing its properties from.</param>
        /// <param name="staticEnv">Value of the static localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="dynEnv">Value of the dynamic localization environment. <c>Null</c> or empty, if not needed.</param>
        /// <param name="guiActionEnvironment">
        /// The action environment determining <see cref="ToolStripMenuItem.Enabled"/>, <see
        /// cref="ToolStripMenuItem.Click"/> and <see cref="IGuiAction.GenerateSubmenuItems"/> carrying the action's properties
        /// to the menu item.
        /// </param>
        /// <param name="addTexts">Dynamic text array for completion.</param>
        /// <exception cref="Exception">
        /// See <see cref="GeneralMenuItem(string, string, string, IEnumerable, VoidFunctor{GeneralMenuItem})"/>.
        /// </exception>
        /// <exception cref="Exception">See <see cref="CalcMenuText"/>.</exception>
        public GeneralMenuItem(
            IGuiAction guiAction,
            string staticEnv,
            string? dynEnv,
            IGuiActionEnvironment? guiActionEnvironment,
            IEnumerable? addTexts,
            VoidFunctor<GeneralMenuItem>? defaultsSetter = null)
            : this(guiAction.Id, staticEnv, dynEnv, addTexts, defaultsSetter)
        {
            // The environment is asserted non-null; a null environment reaches IsEnabled
            // unchanged.
            EnabledFunctor = () =>
            {
                return guiAction.IsEnabled(guiActionEnvironment!);
            };

            if (guiAction.IsMenu)
            {
                // Sub items are generated lazily on each opening and filtered by IsAvailable; menu
                // actions get no Click handler.
                DropDownItemsFunctor = (gMI) =>
                {
                    foreach (IGuiAction subAction in guiAction.GenerateSubmenuItems(guiActionEnvironment!))
                    {
                        if (subAction.IsAvailable(guiActionEnvironment!))
                        {
                            // Sub items take this item's environments, and their addTexts is null
                            // rather than empty.
                            GeneralMenuItem generalMenuItem = new GeneralMenuItem(subAction, staticEnv, dynEnv, guiActionEnvironment, null);
                            DropDownItems.Add(generalMenuItem);
                        }
                    }
                };
            }
            else
            {
                Click += (a, b) => { guiAction.Execute(guiActionEnvironment!); };
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (s_LockObject)
            {
                // The registry is released only once, even though Dispose may run several times.
                if (!m_Disposed)
                {
                    m_Disposed = true;

                    --s_NumberOfExistingMenuItems;
                    string id = s_IDToText[m_ID];
                    s_IDToText.Remove(m_ID);
                    s_ExistingMenuTexts.Remove(id);
                }

                if (disposing)
                {
                    // Setting DropDownItemsFunctor to null here also disposes all sub items
                    // through its setter.
                    EnabledFunctor = null;
                    CheckedFunctor = null;
                    DropDownItemsFunctor = null;

                    if (m_ClickEventHandlerTranslator != null)
                    {
                        m_ClickEventHandlerTranslator.Clear();
                    }

                    // After disposal the translator is null, so adding, removing or raising Click
                    // afterwards fails.
                    m_ClickEventHandlerTranslator = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the Enabled and Checked properties of the menu items via functors <see cref="EnabledFunctor"/>
        /// and <see cref="CheckedFunctor"/>. Event handler for this.Paint event.
        /// </summary>
        public void PaintEventHandler(object? sender, PaintEventArgs e)
        {
            // Enabled and Checked are refreshed on every paint, so the functors must be cheap and
            // free of side effects.
            Functor<bool>? f = EnabledFunctor;

            if (f != null)
            {
                Enabled = f();
            }

            f = CheckedFunctor;

            if (f != null)
            {
                Checked = f();
            }
        }

        /// <summary>
        /// Additional arguments to the <see cref="Constructed"/> event.
        /// </summary>
        public class ConstructionEventArgs : EventArgs
        {
            private IEnumerable? m_AdditionalObjects;

            /// <summary>
            /// All objects the <see cref="GeneralMenuItem"/> was constructed with as <see cref="ICollection{T}"/> of <see cref="object.ToString()"/>s.
            /// </summary>
            public ICollection<string?>? AdditionalTexts
            {
                get
                {
                    return GeneralMenuItem.Convert(m_AdditionalObjects);
                }
            }

            /// <summary>
            /// All objects the <see cref="GeneralMenuItem"/> was constructed with as <see cref="IEnumerable"/>.
            /// </summary>
            public IEnumerable? AdditionalObjects
            {
                get
                {
                    return m_AdditionalObjects;
                }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="additionalTexts">
            /// All objects the <see cref="GeneralMenuItem"/> was constructed with as <see cref="IEnumerable"/>.
            /// </param>
            internal ConstructionEventArgs(IEnumerable? additionalTexts)
            {
                m_AdditionalObjects = additionalTexts;
            }
        }
    }
}
