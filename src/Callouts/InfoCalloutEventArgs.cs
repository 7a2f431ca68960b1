/*
 * Event data that carries an InfoCallout's PopupId as FeatureId.
 */
using System;

namespace QuareFen.Wpf.Controls.Callouts
{
    public class InfoCalloutEventArgs : EventArgs
    {
        public string FeatureId { get; set; }
    }
}
