namespace torneTec.Common.Foundation.GUIDataStructures.ViewController
{
    using System;
    using System.Drawing;
    using System.Linq;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using torneTec.Common.Foundation.FundamentalTypes;
    using torneTec.Common.Foundation.GUIInterfaces;

    using System.Windows.Forms;


#region class BasicViewController



    [System.Runtime.InteropServices.ComVisible(false)]
public class BasicViewController : DisposableBase
, IViewControllerMouse
, IViewControllerDragDrop
{

    /// <summary>
    /// Area around the mouse down point the pointer must leave before a drag starts; empty when no
    /// drag may start.
    /// </summary>
    Rectangle m_DragBoxFromMouseDown = Rectangle.Empty;

    /// <summary>
    /// Set when the selection change of a press is postponed to mouse up.
    /// </summary>
    bool m_SelectionChangeDelayed = false;
    /// <summary>
    /// Set once a drag has begun in the current press, which cancels the delayed selection change.
    /// </summary>
    bool m_DragStarted = false;


    #region IDependentViewController
    /// <summary>
    /// Gets or sets the functor to calculate the information about what is under the mouse.
    /// </summary>
    public Functor<object, Point, object> CalcHitInfoFunctor { get { return m_CalcHitInfoFunctor; } set { m_CalcHitInfoFunctor = value; } }
    /// <summary>
    /// Gets or sets the functor to determine if hit information refers to a valid data value.
    /// </summary>
    public Functor<object, object, bool> IsHitValueFunctor { get { return m_IsHitValueFunctor; } set { m_IsHitValueFunctor = value; } }
    /// <summary>
    /// Gets or sets the functor to determine if hit information refers to a selected data value.
    /// </summary>
    public Functor<object, object, Bool3> IsHitValueSelectedFunctor { get { return m_IsHitValueSelectedFunctor; } set { m_IsHitValueSelectedFunctor = value; } }
    /// <summary>
    /// Gets or sets the functor to determine if hit information refers to a certain context menu area.
    /// </summary>
    public Functor<object, object, bool> IsHitContextMenuAreaFunctor { get { return m_IsHitContextMenuAreaFunctor; } set { m_IsHitContextMenuAreaFunctor = value; } }
    public Functor<object, object, bool> IsHitSpecifyColumnFilterAreaFunctor { get; set; }
    public VoidFunctor<object, ViewControllerEventArgs, object> SpecifyColumnFilterFunctor { get; set; }


    /// <summary>
    /// Gets or sets the functor to get the contents as data object.
    /// </summary>
    public Functor<object, ViewControllerEventArgs, IDataObject> ContentsAsDataObjectFunctor { get { return m_ContentsAsDataObjectFunctor; } set { m_ContentsAsDataObjectFunctor = value; } }
    /// <summary>
    /// Gets or sets the functor to get the possible drag drop effects.
    /// </summary>
    public Functor<object, ViewControllerEventArgs, object, DragDropEffects> PossibleDragDropEffectsFunctor { get { return m_PossibleDragDropEffectsFunctor; } set { m_PossibleDragDropEffectsFunctor = value; } }
    /// <summary>
    /// Gets or sets the functor to get the possible drop effects.
    /// </summary>
    public Functor<object, ViewControllerEventArgs, object, IDataObject, DragDropEffects> PossibleDropEffectsFunctor { get { return m_PossibleDropEffectsFunctor; } set { m_PossibleDropEffectsFunctor = value; } }
    /// <summary>
    /// Gets or sets the functor to do the drop action and to determine the resulting drop effect.
    /// </summary>
    public Functor<object, ViewControllerEventArgs, object, IDataObject, DragDropEffects> DropFunctor { get { return m_DropFunctor; } set { m_DropFunctor = value; } }
    #endregion 



    /// <summary>
    /// Gets or sets the functor to determine if should do an immediate selection / deselection rather than a delayed notification.
    /// </summary>
    public Functor<object, ViewControllerEventArgs, object, bool> IsForceImmediateSelectionFunctor { get { return m_IsForceImmediateSelectionFunctor; } set { m_IsForceImmediateSelectionFunctor = value; } }

    /// <summary>
    /// Gets or sets the functor to do selection adjustment.
    /// </summary>
    /// <remarks>
    /// The caller may use this to select a different item than the item hit for the mouse down operation, 
    /// e.g. selecting the parent of a tree node.
    /// </remarks>
    public VoidFunctor<object, ViewControllerEventArgs,            object> AdjustSelectionFunctor { get { return m_AdjustSelectionFunctor; } set { m_AdjustSelectionFunctor = value; } }
    /// <summary>
    /// Gets or sets the functor to do the delayed (e.g. mouse up) selection adjustment.
    /// </summary>
    public VoidFunctor<object, ViewControllerEventArgs,            object> AdjustSelectionDelayedFunctor { get { return m_AdjustSelectionDelayedFunctor; } set { m_AdjustSelectionDelayedFunctor = value; } }


    #region IDependentViewController
    Functor<object, Point, object> m_CalcHitInfoFunctor;
    Functor<object, object, bool> m_IsHitValueFunctor;
    Functor<object, object, Bool3> m_IsHitValueSelectedFunctor;
    Functor<object, ViewControllerEventArgs, object, bool> m_IsForceImmediateSelectionFunctor;
    Functor<object, object, bool> m_IsHitContextMenuAreaFunctor;

    Functor<object, ViewControllerEventArgs, IDataObject> m_ContentsAsDataObjectFunctor;
    Functor<object, ViewControllerEventArgs, object, DragDropEffects> m_PossibleDragDropEffectsFunctor;
    Functor<object, ViewControllerEventArgs, object, IDataObject, DragDropEffects> m_PossibleDropEffectsFunctor;
    Functor<object, ViewControllerEventArgs, object, IDataObject, DragDropEffects> m_DropFunctor;

    VoidFunctor<object, ViewControllerEventArgs, object> m_AdjustSelectionFunctor;
    VoidFunctor<object, ViewControllerEventArgs, object> m_AdjustSelectionDelayedFunctor;

    /// <summary>
    /// Calculates the information about what is under the mouse.
    /// </summary>
    /// <param name="sender">The object.</param>
    /// <param name="pt">The point in client coordinates.</param>
    /// <returns>any information object to hold data about what is under the mouse. Use this if you want to specify a delayed action.</returns>
    public virtual object CalcHitInfo(object sender, Point pt)
    {
        // Each functor is read once into a local so a concurrent reset between the null test and
        // the call cannot cause a null call.
        var f = m_CalcHitInfoFunctor;
        return f == null ? null : f(sender, pt);
    }

    /// <summary>
    /// Determines if hit information refers to a valid data value.
    /// </summary>
    /// <param name="sender">The object.</param>
    /// <param name="hitInfo">The information about what is under the mouse.</param>
    /// <returns>whether something is hit.</returns>
    public virtual bool IsHitValue(object sender, object hitInfo)
    {
        var f = m_IsHitValueFunctor;
        return f != null && f(sender, hitInfo);
    }

    public virtual bool IsForceImmediateSelection(object sender, ViewControllerEventArgs eA, object hitInfo)
    {
        var f = m_IsForceImmediateSelectionFunctor;
        // Without a functor, presses on selected items are always delayed.
        return f != null ? f(sender, eA, hitInfo) : false;
    }

    /// <summary>
    /// Determines if hit information refers to a selected data value.
    /// </summary>
    /// <param name="sender">The object.</param>
    /// <param name="hitInfo">The information about what is under the mouse.</param>
    /// <returns>whether something is hit.</returns>
    public virtual Bool3 IsHitValueSelected(object sender, object hitInfo)
    {
        var f = m_IsHitValueSelectedFunctor;
        // Unknown is returned without a functor, which makes MouseDown neither delay nor adjust
        // the selection.
        return f == null ? Bool3.Unknown : f(sender, hitInfo);
    }

    public virtual void AdjustSelection(object sender, ViewControllerEventArgs eA, object hitInfo)
    {
        var f = m_AdjustSelectionFunctor;
        if (f != null)
            f(sender, eA, hitInfo);
    }

    public virtual void AdjustSelectionDelayed(object sender, ViewControllerEventArgs eA, object hitInfo)
    {
        var f = m_AdjustSelectionDelayedFunctor;
        if (f != null)
            f(sender, eA, hitInfo);
    }
    /// <summary>
    /// Determines if hit information refers to a certain context menu area.
    /// </summary>
    /// <param name="sender">The object.</param>
    /// <param name="hitInfo">The information about what is under the mouse.</param>
    /// <returns>whether something is hit.</returns>
    public virtual bool IsHitContextMenuArea(object sender, object hitInfo)
    {
        var f = m_IsHitContextMenuAreaFunctor;
        // Without its own functor, the context menu area is any valid data value.
        return f == null ? IsHitValue(sender, hitInfo) : f(sender, hitInfo);
    }

    public event VoidFunctor<object, ViewControllerEventArgs> BeforeContextMenu;
    public virtual void RaiseBeforeContextMenu(object sender, ViewControllerEventArgs eA)
    {
        // The delegate is copied before the null test for the same reason as the functors.
        var ev = BeforeContextMenu;
        if (ev != null) ev(sender, eA);
    }

    /// <summary>
    /// False without a functor, so column filtering is off until a view plugs one in.
    /// </summary>
    public virtual bool IsHitSpecifyColumnFilterArea(object sender, object hitInfo)
    {
        var f = IsHitSpecifyColumnFilterAreaFunctor;
        return f != null && f(sender, hitInfo);
    }


    /// <summary>
    /// Gets the contents as data object.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    /// <returns>the contents as data object.</returns>
    public virtual IDataObject ContentsAsDataObject(object sender, ViewControllerEventArgs eA)
    {
        var f = ContentsAsDataObjectFunctor;
        return f == null ? null : f(sender, eA);
    }
    /// <summary>
    /// Gets the possible drag drop effects.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    /// <param name="contents">The hit contents.</param>
    /// <returns>the possible drag drop effects.</returns>
    public virtual DragDropEffects PossibleDragDropEffects(object sender, ViewControllerEventArgs eA, object contents)
    {
        var f = PossibleDragDropEffectsFunctor;
        // Without a functor every effect is offered; StartDrag only skips the drag when the result
        // is None.
        return f == null ? DragDropEffects.All : f(sender, eA, contents);
    }
    /// <summary>
    /// Gets the possible drop effects.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    /// <param name="hitInfo">The information about what is under the mouse.</param>
    /// <param name="data">The dragged data.</param>
    /// <returns>the possible drop effects.</returns>
    public virtual DragDropEffects PossibleDropEffects(object sender, ViewControllerEventArgs eA, object hitInfo, IDataObject data)
    {
        var f = PossibleDropEffectsFunctor;
        // Without a functor nothing may be dropped, so a view accepts drops only after it plugs
        // one in.
        return f == null ? DragDropEffects.None : f(sender, eA, hitInfo, data);
    }

    /// <summary>
    /// Does the drop action and determines the drop effect.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    /// <param name="hitInfo">The information about what is under the mouse.</param>
    /// <param name="data">The dragged / dropped data.</param>
    /// <returns>the drop effect.</returns>
    public virtual DragDropEffects Drop(object sender, ViewControllerEventArgs eA, object hitInfo, IDataObject data)
    {
        var f = DropFunctor;
        // Without a drop functor the drop is reported as None.
        return f == null ? DragDropEffects.None : f(sender, eA, hitInfo, data);
    }
    #endregion

    #region IViewControllerMouse
    /// <summary>
    /// Does mouse down actions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void MouseDown(object sender, ViewControllerEventArgs eA)
    {
        // MouseDown, MouseUp and MouseMove require the original arguments to be MouseEventArgs.
        MouseEventArgs args = eA.OriginalEventArgs as MouseEventArgs;

        // All press state is reset first so nothing from an earlier press that got no mouse up
        // carries over.
        m_DragBoxFromMouseDown = Rectangle.Empty;
        m_SelectionChangeDelayed = false;
        m_DragStarted = false;

        Point pt = new Point(args.X, args.Y);
        var hitInfo = CalcHitInfo(sender, pt);
        if (IsHitValue(sender, hitInfo))
        {
            Size dragSize = SystemInformation.DragSize;
            // The box is centred on the press point and sized by the system drag threshold, e.g. a
            // 4x4 drag size at (100,50) gives a box from (98,48) of 4x4.
            m_DragBoxFromMouseDown =
                new Rectangle(new Point(args.X - (dragSize.Width / 2), args.Y - (dragSize.Height / 2)), dragSize);

            Bool3 selected = IsHitValueSelected(sender, hitInfo);
            // A press on an already selected item leaves the selection alone until mouse up, so a
            // multi-selection can be dragged as a whole; if no drag follows, MouseUp applies
            // AdjustSelectionDelayed. Unknown selection state changes nothing now or later.
            if (selected.IsTrue && !IsForceImmediateSelection(sender, eA, hitInfo))
                m_SelectionChangeDelayed = true;  // in that case do the selection on mouse up
            else if (selected.IsFalse)
                AdjustSelection(sender, eA, hitInfo);
        };

        // The menu comes from the provider's ViewController, which may be a different controller
        // than this one; without a provider no menu is shown.
        if (IsHitContextMenuArea(sender, hitInfo) && (args.Button & MouseButtons.Right) == MouseButtons.Right)
        {
            var prov = sender as IViewControllerProvider;
            if (prov != null && prov.ViewController != null)
            {
                // Exceptions from the before-menu handlers, menu creation or showing are swallowed
                // so a failed menu never breaks mouse handling.
                try
                {
                    RaiseBeforeContextMenu(sender, eA);
                    ContextMenuStrip menu = prov.ViewController.ContextMenu(sender, eA);
                    // A context menu replaces the pending click, so the delayed selection change
                    // must not run on the following mouse up.
                    m_SelectionChangeDelayed = false;
                    if (menu != null)
                        menu.Show(sender as Control, pt);
                }
                catch (Exception)
                {
                }
            }
        }
        // Column filter handling runs independently of the selection and menu steps above, so one
        // press may both select and trigger it.
        if( IsHitSpecifyColumnFilterArea(sender, hitInfo) && (args.Button & MouseButtons.Left) == MouseButtons.Left)
        {
            var f = SpecifyColumnFilterFunctor;
            if (f != null)
                f(sender, eA, hitInfo);
        }

    }

    /// <summary>
    /// Does mouse up actions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void MouseUp(object sender, ViewControllerEventArgs eA)
    {
        // Only a press on a selected item with no drag started gets the delayed change; the hit is
        // recalculated at the release point.
        if (m_SelectionChangeDelayed && !m_DragStarted)
        {
            MouseEventArgs args = eA.OriginalEventArgs as MouseEventArgs;
            Point pt = new Point(args.X, args.Y);
            var hitInfo = CalcHitInfo(sender, pt);
            AdjustSelectionDelayed(sender, eA, hitInfo);
        }
        // Every release ends the press, so all state is cleared whether or not a delayed change
        // ran.
        m_DragBoxFromMouseDown = Rectangle.Empty;
        m_SelectionChangeDelayed = false;
        m_DragStarted = false;
    }

    /// <summary>
    /// Does mouse move actions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void MouseMove(object sender, ViewControllerEventArgs eA)
    {
        MouseEventArgs args = eA.OriginalEventArgs as MouseEventArgs;
        // The sender must be a Control; the drag is started through its provider.
        Control ctrl = (Control)sender;

        // The empty try with the work in finally keeps a thread abort from interrupting the flag
        // set, StartDrag and drag box reset halfway, so m_DragStarted and m_DragBoxFromMouseDown
        // stay consistent with whether a drag began.
        if ((args.Button & MouseButtons.Left) == MouseButtons.Left &&
            m_DragBoxFromMouseDown != Rectangle.Empty &&  
            !m_DragBoxFromMouseDown.Contains(args.X, args.Y))
            try
            {
            }
            finally
            {
                var prov = sender as IViewControllerProvider;
                if (prov != null && prov.ViewControllerDragDrop != null)
                {
                    // Set before StartDrag because DoDragDrop runs a modal loop; MouseUp may
                    // arrive while the flag must already stop the delayed selection change.
                    m_DragStarted = true;
                    prov.ViewControllerDragDrop.StartDrag(sender, eA);
                    // Clearing the box keeps later moves in the same press from starting a second
                    // drag.
                    m_DragBoxFromMouseDown = Rectangle.Empty;
                }
            }
    }
    #endregion

    #region IViewControllerDragDrop
    /// <summary>
    /// Starts a drag and drop operation.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void StartDrag(object sender, ViewControllerEventArgs eA)
    {
        var contents = ContentsAsDataObject(sender, eA);
        // A null data object or no allowed effect means no drag; DoDragDrop blocks until the drag
        // ends.
        if (contents == null) return;
        var effect = PossibleDragDropEffects(sender, eA, contents);
        if (effect == DragDropEffects.None) return;
        ((Control)sender).DoDragDrop(contents, effect);
    }

    /// <summary>
    /// Does actions to continue actual drag operation (called in the QueryContinueDrag event).
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void QueryContinueDrag(object sender, ViewControllerEventArgs eA) { }

    /// <summary>
    /// Does actions to display any specific drag dependend UI stuff (called in the GiveFeedback event).
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void GiveFeedbackDrag(object sender, ViewControllerEventArgs eA) { }
    #endregion


    #region IViewControllerDragDrop

    /// <summary>
    /// Does drag enter actions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void DragEnter(object sender, ViewControllerEventArgs eA) { }
    /// <summary>
    /// Does drag leave actions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void DragLeave(object sender, ViewControllerEventArgs eA) { }

    /// <summary>
    /// Does dregging actions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void DragOver(object sender, ViewControllerEventArgs eA)
    {
        DragEventArgs args = eA.OriginalEventArgs as DragEventArgs;
        if (args == null) return;
        Point pntAbs = new Point(args.X, args.Y);
        // Drag event coordinates are in screen space, while CalcHitInfo expects client
        // coordinates.
        Point pnt = (sender as Control).PointToClient(pntAbs);
        var hitInfo = CalcHitInfo(sender, pnt);
        // The effect is recalculated on every move so feedback follows the item under the pointer.
        args.Effect = PossibleDropEffects(sender, eA, hitInfo, args.Data);
    }

    /// <summary>
    /// Does drop actions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eA">Information on the view controller event.</param>
    public virtual void DragDrop(object sender, ViewControllerEventArgs eA)
    {
        DragEventArgs args = eA.OriginalEventArgs as DragEventArgs;
        if (args == null) return;
        Point pntAbs = new Point(args.X, args.Y);
        // Screen coordinates are converted as in DragOver so hit information matches the mouse
        // handlers.
        Point pnt = (sender as Control).PointToClient(pntAbs);
        var hitInfo = CalcHitInfo(sender, pnt);
        args.Effect = Drop(sender, eA, hitInfo, args.Data);
    }
    #endregion
}
#endregion

}
