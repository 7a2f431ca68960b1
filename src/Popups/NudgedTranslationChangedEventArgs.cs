/*
 * Event data that carries one Vector, the nudged translation, which is set in the constructor and
 * read-only afterwards.
 */
namespace QuareFen.Wpf.Controls.Popups
{
    using System;
    using System.Windows;

    public class NudgedTranslationChangedEventArgs : EventArgs
    {
        public NudgedTranslationChangedEventArgs(Vector nudgedTranslation)
        {
            NudgedTranslation = nudgedTranslation;
        }

        public Vector NudgedTranslation { get; }
    }
}
