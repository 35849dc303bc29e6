/*
 * Pairs a slider with a label that shows its value as a whole number. The properties expose the
 * slider's double values as ints, and the change handler keeps the label in step while the user
 * drags.
 */
using Microsoft.Maui.Controls;
using Belbeza.Utils;

namespace Belbeza.Views
{
    public partial class SliderTextView : ContentView
    {
        public int Value
        {
            // The cast truncates, so a slider position of 12.7 reads as 12.
            get => (int)sldValue.Value;
            set
            {
                sldValue.Value = value;
                labValue.Text = Tools.toString(value);
            }
        }

        public int Minimum
        {
            get => (int)sldValue.Minimum;
            set
            {
                sldValue.Minimum = value;
            }
        }

        public int Maximum
        {
            get => (int)sldValue.Maximum;
            set
            {
                sldValue.Maximum = value;
            }
        }

        public SliderTextView()
        {
            InitializeComponent();

        }

        private void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            labValue.Text = Tools.toString((int)sldValue.Value);
        }
    }
}
