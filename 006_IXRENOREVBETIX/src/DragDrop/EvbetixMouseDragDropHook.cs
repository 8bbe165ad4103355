using System;
using System.Linq;
using SAPbouiCOM;

namespace IXRENOR.EVBETIX.DragDrop
{
    /// <summary>
    /// Reports a drag and drop of the mouse inside the client: the position where the button went
    /// down and where it came up. No Windows mouse hook exists on this machine, so SetHookProc
    /// listens to the client stand-in's mouse (its command "drag"); a drag at least the minimal
    /// distance long reaches the subscribers of OnDragDop as the hook's callback would.
    /// </summary>
    public static class EvbetixMouseDragDropHook
    {
        public static event EventHandler<MouseDragDropEventArgs> OnDragDop;

        private static bool bHooked;
        private static int iDistance;

        public static void SetHookProc(int iMinDistance)
        {
            iDistance = iMinDistance;
            if (!bHooked)
                Mouse.Dragged += OnMouseDragged;
            bHooked = true;
        }

        public static void Unhook()
        {
            Mouse.Dragged -= OnMouseDragged;
            bHooked = false;
        }

        private static void OnMouseDragged(int iDownX, int iDownY, IntPtr oDownWindow, int iUpX, int iUpY, IntPtr oUpWindow)
        {
            // A shorter move is a click, not a drag.
            if (Math.Abs(iUpX - iDownX) < iDistance && Math.Abs(iUpY - iDownY) < iDistance)
                return;
            OnMouseDragDrop(new MouseDragDropEventArgs
            {
                DownPosition = new MousePosition { X = iDownX, Y = iDownY, WindowHandle = oDownWindow },
                UpPosition = new MousePosition { X = iUpX, Y = iUpY, WindowHandle = oUpWindow }
            });
        }

        /// <summary>
        /// The hook's callback: a drop between two positions.
        /// </summary>
        public static void OnMouseDragDrop(MouseDragDropEventArgs e)
        {
            if (bHooked && OnDragDop != null)
                OnDragDop(null, e);
        }

        /// <summary>
        /// A mouse position on the screen and the window under it.
        /// </summary>
        public class MousePosition
        {
            public int X { get; set; }
            public int Y { get; set; }
            public IntPtr WindowHandle { get; set; }
        }

        public class MouseDragDropEventArgs : EventArgs
        {
            public MousePosition DownPosition { get; set; }
            public MousePosition UpPosition { get; set; }
        }
    }

    /// <summary>
    /// The form and the items under the positions where a drag started and where it was dropped.
    /// </summary>
    public class DragDopEVBETIXInfo
    {
        public Form EVBETIXForm { get; set; }
        public string DownFormUID { get; set; }
        public string DownItemUID { get; set; }
        public string UpFormUID { get; set; }
        public string UpItemUID { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Finds the items of EVBETIXForm under both positions (form coordinates are the screen
        /// position less the form's left and top).
        /// </summary>
        public void GetDragDropInfo(Application oApplication, EvbetixMouseDragDropHook.MouseDragDropEventArgs e)
        {
            Date = DateTime.Now;
            DownFormUID = UpFormUID = EVBETIXForm.UniqueID;
            DownItemUID = GetItemAt(e.DownPosition);
            UpItemUID = GetItemAt(e.UpPosition);
        }

        private string GetItemAt(EvbetixMouseDragDropHook.MousePosition oPosition)
        {
            int iX = oPosition.X - EVBETIXForm.Left;
            int iY = oPosition.Y - EVBETIXForm.Top;
            for (int i = 0; i < EVBETIXForm.Items.Count; i++)
            {
                Item oItem = EVBETIXForm.Items.Item(i);
                if (oItem.Visible && iX >= oItem.Left && iX < oItem.Left + oItem.Width && iY >= oItem.Top && iY < oItem.Top + oItem.Height)
                    return oItem.UniqueID;
            }
            return null;
        }
    }
}
