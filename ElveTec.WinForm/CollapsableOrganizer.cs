/*
 * Keeps controls stacked beneath collapsible group boxes. When a registered group box collapses,
 * expands or moves, each control registered below it is moved so its top clears the lowest of all
 * group boxes registered above it. Two lookups, filled by Add, hold these many-to-many links in
 * both directions. Moving a control that is itself a registered group box raises its Moved event,
 * so the repositioning cascades down the chain. SetBottom names the control whose moves resize the
 * owner, and Organize applies everything once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ElveTec.WinForm
{
    public sealed class CollapsableOrganizer
    {
        private Control _Owner;
        private Control _Bottom;

        private Dictionary<CollapsableGroupBox, List<Control>> _ControlLookup;
        private Dictionary<Control, List<CollapsableGroupBox>> _CollapsableLookup;

        public CollapsableOrganizer(Control Owner)
        {
            _Owner = Owner;
            _ControlLookup = new Dictionary<CollapsableGroupBox, List<Control>>();
            _CollapsableLookup = new Dictionary<Control, List<CollapsableGroupBox>>();
        }

        /// <summary>
        /// Handlers are attached only the first time a group box is added. Adding the same pair
        /// twice stores duplicate entries, which only repeat the same maximum.
        /// </summary>
        public void Add(CollapsableGroupBox TopCollapsable, Control BottomControl)
        {
            List<Control> bottomControls = null;
            List<CollapsableGroupBox> topCollapsables = new List<CollapsableGroupBox>();

            if (_ControlLookup.ContainsKey(TopCollapsable))
            {
                bottomControls = _ControlLookup[TopCollapsable];
            }
            else
            {
                bottomControls = new List<Control>();
                _ControlLookup.Add(TopCollapsable, bottomControls);
                TopCollapsable.Collapsed += new EventHandler(Collapsable_Changed);
                TopCollapsable.Expanded += new EventHandler(Collapsable_Changed);
                TopCollapsable.Moved += new EventHandler(Collapsable_Changed);
            }

            if (_CollapsableLookup.ContainsKey(BottomControl))
            {
                topCollapsables = _CollapsableLookup[BottomControl];
            }
            else
            {
                topCollapsables = new List<CollapsableGroupBox>();
                _CollapsableLookup.Add(BottomControl, topCollapsables);
            }

            bottomControls.Add(BottomControl);
            topCollapsables.Add(TopCollapsable);
        }

        public void SetBottom(Control Bottom)
        {
            _Bottom = Bottom;
            _Bottom.Move += new EventHandler(_Bottom_Move);
        }

        void _Bottom_Move(object sender, EventArgs e)
        {
            // Fits the owner's height to the bottom control plus the window frame: Bottom 300,
            // caption 23 and border 4 give 300 + 12 + 23 + 8 = 343.
            _Owner.Height = _Bottom.Bottom + 12 + SystemInformation.CaptionHeight + SystemInformation.FrameBorderSize.Height * 2;
        }

        void Collapsable_Changed(object sender, EventArgs e)
        {
            CollapsableGroupBox source = (CollapsableGroupBox)sender;
            List<Control> bottomControls = _ControlLookup[source];
            int start;

            foreach (Control bottomControl in bottomControls)
            {
                // Starts at the source's Bottom; the inner loop covers the source again with
                // margins, because Add listed it above this control.
                start = source.Bottom;

                foreach (CollapsableGroupBox topCollapsable in _CollapsableLookup[bottomControl])
                {
                    // A box with Bottom 120 and bottom margin 3 above a control with top margin 3
                    // places that control at 126, unless another box above reaches lower.
                    start = Math.Max(start, topCollapsable.Bottom + topCollapsable.Margin.Bottom + bottomControl.Margin.Top);
                }

                bottomControl.Top = start;
            }
        }

        /// <summary>
        /// Needs SetBottom first, because _Bottom_Move reads _Bottom. The null arguments are never
        /// read by either handler.
        /// </summary>
        public void Organize()
        {
            foreach (CollapsableGroupBox collapsable in _ControlLookup.Keys)
            {
                Collapsable_Changed(collapsable, null);
            }
            this._Bottom_Move(null, null);
        }

    }
}
