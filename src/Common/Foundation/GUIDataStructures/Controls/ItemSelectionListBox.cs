/*
 * A list box whose items the user can reorder by dragging, or move into another instance by
 * dropping them there. A left-button drag carries the selected item and its source list in a
 * DragDropObject, and OnDragDrop uses that sender to choose between reordering within this list
 * and transferring between lists. In a transfer the target inserts the item first and then removes
 * it from the source through RemoveItem. Items are owner-drawn, with an optional 16-pixel icon
 * followed by their display name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.Controls
{
  /// <summary>
  /// This class is for internal use only!
  /// </summary>
  internal class ItemSelectionListBox : ListBox
  {
    /// <summary>
    /// Static, so every instance shares one cursor, loaded from an embedded resource located
    /// relative to this type's namespace.
    /// </summary>
    private static Cursor m_InsertCursor = new Cursor(typeof(ItemSelectionListBox), "InsertCursor.cur");

    /// <summary>
    /// Drag payload that pairs the dragged item with the list box it came from, so the drop target
    /// can tell a reorder from a transfer.
    /// </summary>
    internal class DragDropObject
    {
      private Object m_Object;
      private ItemSelectionListBox m_ListBox;

      internal DragDropObject(Object o, ItemSelectionListBox sender)
      {
        m_Object = o;
        m_ListBox = sender;
      }

      internal ItemSelectionListBox Sender { get { return m_ListBox; } }
      internal Object DragObject { get { return m_Object; } }

    }

    public ItemSelectionListBox()
    {
      InitializeComponent();

      // Events
      DrawMode = DrawMode.OwnerDrawFixed;
      AllowDrop = true;
      DoubleBuffered = true;

      this.GiveFeedback += ItemSelectionListBoxGiveFeedback;
    }

    /// <summary>
    /// After removal, keeps the same position selected; if the removed item was last, the selection
    /// moves back one. Example: with 3 items, removing index 2 leaves Count 2, so index 1 is
    /// selected. If the list becomes empty, or the object was not in the list, index ends below
    /// zero and the selection is left unchanged.
    /// </summary>
    internal void RemoveItem(Object o)
    {
      int index = this.Items.IndexOf(o);
      this.Items.Remove(o);

      if (index == this.Items.Count)
        index--;

      if (index >= 0)
        this.SelectedIndex = index;
    }

    internal void InsertItem(int index, Object o)
    {
      // An out-of-range index raises an ArgumentException subtype and is swallowed, so the list
      // and its selection stay unchanged.
      try
      {
        this.Items.Insert(index, o);
        this.SelectedIndex = index;
      }
      catch (ArgumentException) { }
    }
    
    #region Private members

    #region Base class overrides
    
    protected override void OnMouseMove(MouseEventArgs e)
    {
      // Only a left-button move over an existing item starts a drag; DoDragDrop does not return
      // until the drag ends.
      if (e.Button == MouseButtons.Left && IndexFromPoint(e.X, e.Y) >= 0)
      {
        ItemSelectionListBox.DragDropObject o = new ItemSelectionListBox.DragDropObject(this.SelectedItem, this);
        DoDragDrop(o, DragDropEffects.Move);
      }

      base.OnMouseMove(e);
    }

    private void ItemSelectionListBoxGiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      // While a move is possible, the insert cursor replaces the system drag cursors.
      if (e.Effect == DragDropEffects.Move)
      {
        e.UseDefaultCursors = false;
        Cursor = m_InsertCursor;
      }
      else
      {
        e.UseDefaultCursors = true;
      }
    }

    protected override void OnDragEnter(DragEventArgs drgevent)
    {
      // Only payloads of this list's own type get the Move effect; any other data leaves the
      // effect as it is.
      if (drgevent.Data.GetDataPresent(typeof(ItemSelectionListBox.DragDropObject)))
      {
        if ((ItemSelectionListBox.DragDropObject)drgevent.Data.GetData(typeof(ItemSelectionListBox.DragDropObject)) != null)
        {
          drgevent.Effect = DragDropEffects.Move;
          Cursor = m_InsertCursor;
        }
      }

      base.OnDragEnter(drgevent);
    }

    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      if (drgevent.Data.GetDataPresent(typeof(ItemSelectionListBox.DragDropObject)))
      {
        ItemSelectionListBox.DragDropObject draggedObject = (ItemSelectionListBox.DragDropObject)drgevent.Data.GetData(typeof(ItemSelectionListBox.DragDropObject));

        if (draggedObject != null)
        {
          // Drop coordinates arrive in screen space; IndexFromPoint returns -1 when no item lies
          // under the pointer.
          Point p = PointToClient(new Point(drgevent.X, drgevent.Y));
          int index = IndexFromPoint(p);

          if (draggedObject.Sender == this)
          {
            // Dropping below the last item of the same list moves the item to the last position.
            index = (index < 0) ? Items.Count - 1 : index;

            if (Items[index] != draggedObject.DragObject &&
                Items.Count > index &&
                index >= 0)
            {
              RemoveItem(draggedObject.DragObject);

              if (Items.IndexOf(draggedObject.DragObject) > index)
                index--;

              InsertItem(index, draggedObject.DragObject);
            }
          }
          else
          {
            // In another list, a drop below the last item appends the item to the end.
            index = (index < 0) ? Items.Count : index;

            InsertItem(index, draggedObject.DragObject);

            // The item is removed from the source only after it has been inserted here, and the
            // source's cursor is reset because its drag has ended.
            if (draggedObject.Sender != null)
            {
              draggedObject.Sender.RemoveItem(draggedObject.DragObject);
              draggedObject.Sender.Cursor = Cursors.Default;
            }
          }
        }
      }

      // Reset on every drop, including drops with foreign data.
      Cursor = Cursors.Default;

      base.OnDragDrop(drgevent);
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      if (e.Index >= 0)
      {
        // Only ListBoxObject items are painted here; any other item gets just the base handling.
        ItemSelectionUserCtrl.ListBoxObject lbo = Items[e.Index] as ItemSelectionUserCtrl.ListBoxObject;

        if (lbo != null)
        {
          try
          {
            Rectangle bounds = e.Bounds;

            e.DrawBackground();

            if (lbo.Icon != null)
            {
              Rectangle iconBounds = bounds;

              iconBounds.Width = 16;
              iconBounds.Height = 16;

              // Text starts one pixel past the 16-pixel icon.
              bounds.Offset(16 + 1, 0);

              e.Graphics.DrawImage(lbo.Icon, iconBounds);
            }

            if ((e.State & DrawItemState.Focus) == DrawItemState.Focus)
            {
              e.DrawFocusRectangle();
            }

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
              e.Graphics.DrawString(lbo.DisplayName, Font, SystemBrushes.HighlightText, bounds);
            }
            else
            {
              e.Graphics.DrawString(lbo.DisplayName, Font, SystemBrushes.WindowText, bounds);
            }
          }
          catch (Exception) { }
        }
      }

      base.OnDrawItem(e);
    }

    #endregion

    #region Component Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unhooked here because the handler was attached in the constructor.
        this.GiveFeedback -= ItemSelectionListBoxGiveFeedback;

        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    #endregion
    #endregion
  }
}
