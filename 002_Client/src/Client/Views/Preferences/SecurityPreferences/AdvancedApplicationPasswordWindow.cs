/*
 * A modal dialog built from the "MainWidget" object with a single spin button whose value
 * Iterations reads and writes.
 */
using System;
using Client.Helpers;
using Client.Windows;
using Gtk;

namespace Client.Views.Preferences.SecurityPreferences
{
    public class AdvancedApplicationPasswordWindow : BaseModalDialog
    {
        [Builder.Object] private readonly SpinButton numIterations;

        public AdvancedApplicationPasswordWindow() : 
            this (BuilderHelper.CreateBuilder())
        { }

        private AdvancedApplicationPasswordWindow(Builder builder) 
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }
        
        public int Iterations
        {
            get => numIterations.ValueAsInt;
            set
            {
                // Values outside the spin button's adjustment range are ignored, so the spin keeps
                // its previous value.
                if (value >= numIterations.Adjustment.Lower && value <= numIterations.Adjustment.Upper)
                {
                    numIterations.Value = value;
                }
            }
        }
    }
}
