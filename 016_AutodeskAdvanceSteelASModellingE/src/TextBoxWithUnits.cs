/*
 * Text box that holds a length as a double and shows it through the current document's length
 * unit. While the user types, each valid edit updates the stored value without changing the text.
 * Pressing Enter or leaving the box commits the value, reformats the text and raises the bubbling
 * ValueChanged event. Invalid text is kept while typing but is replaced by the last good value on
 * commit.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Xaml;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.ASModellingExtensions
{
	public class TextBoxWithUnits : TextBox
    {
        /// <summary>
        /// Last value accepted by ValidateInput or set through DoubleValue.
        /// </summary>
        private double CurrentValue;
        public bool AllowNegativeValues;        
        /// <summary>
        /// Length units of the document that was current when the box was built; null means plain
        /// double parsing and ToString formatting.
        /// </summary>
        private UnitsSet MyUnits;        
        #region Constructor
        public TextBoxWithUnits()
        {
            using (OpenDatabase ASDB = DocumentManager.GetCurrentDocument().CurrentDatabase)
            {
                MyUnits = ASDB.Units;
            }
            // Runs after MyUnits is set, so the initial 0 is shown in document units.
            this.DoubleValue = 0.0;
            this.AllowNegativeValues = true;            
            
            // LostFocus and Enter commit the value with reformatting; TextChanged only refreshes
            // the stored value.
            this.LostFocus += TextBoxWithUnits_LostFocus;
            this.TextChanged += TextBoxWithUnits_TextChanged;            
            this.KeyDown += TextBoxWithUnits_KeyDown;
        }
        #endregion
        #region Properties

        public double DoubleValue
        {
            get
            {
                return this.CurrentValue;
            }
            set
            {
                // Assigning Text below raises TextChanged, which parses the freshly formatted
                // string back into CurrentValue through ValidateInput(false).
                this.CurrentValue = value;
                if (this.MyUnits != null)
                {
                    this.Text = this.MyUnits.GetUnit(Unit.eUnitType.kUTLength).GetDisplayString(CurrentValue, false, false, false, false, ' ', false, false);
                }
                else
                {
                    this.Text = CurrentValue.ToString();
                }
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Bubbling strategy, so the hosting window can handle the event on the box itself or on a
        /// parent element.
        /// </summary>
        public static readonly System.Windows.RoutedEvent ValueChangedEvent = System.Windows.EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextBoxWithUnits));


        ///<summary>
        ///Occurs when the value has been validated.
        ///</summary>
        public event RoutedEventHandler ValueChanged
        {
            add
            {
                this.AddHandler(TextBoxWithUnits.ValueChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(TextBoxWithUnits.ValueChangedEvent, value);
            }
        }

        ///<summary>
        ///Raises the ValueChanged event.
        ///</summary>        
        private void RaiseValueChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TextBoxWithUnits.ValueChangedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        #region Texbox
        void TextBoxWithUnits_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                    ValidateInput(true);
            }
            catch (System.Exception)
            {
            }
        }

        void TextBoxWithUnits_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ValidateInput(false);
            }
            catch (System.Exception)
            {
            }
        }

        void TextBoxWithUnits_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ValidateInput(true);
            }
            catch (System.Exception)
            {
            }
        }

        private void ValidateInput(bool updateText)
        {
            try
            {
                // Validity is judged by the document's length unit before any parsing happens.
                if (MyUnits.GetUnit(Unit.eUnitType.kUTLength).IsValid(this.Text))
                {
                    if (this.MyUnits != null)
                    {
                        // The commit path reformats the text through DoubleValue; the typing path
                        // sets only the backing field, so the user's text stays as typed.
                        if (updateText)
                            this.DoubleValue = MyUnits.GetUnit(Unit.eUnitType.kUTLength).GetDoubleValue(this.Text);
                        else
                            this.CurrentValue = MyUnits.GetUnit(Unit.eUnitType.kUTLength).GetDoubleValue(this.Text);
                    }
                    else
                    {
                        double val = 0.0;
                        // Parses with the thread's current culture.
                        if (double.TryParse(this.Text, out val))
                        {
                            if (updateText)
                                this.DoubleValue = val;
                            else
                                this.CurrentValue = val;
                        }
                        else
                        {
                            this.Text = this.CurrentValue.ToString();
                        }
                    }
                    // Raised only for a committed valid value, not on every keystroke.
                    if (updateText)
                        RaiseValueChangedEvent();
                }
                else
                {
                    // On commit, re-assigning the last value replaces the invalid text with it;
                    // while typing, the stored value is left unchanged.
                    if (updateText)
                        this.DoubleValue = this.DoubleValue;
                    else
                        this.CurrentValue = this.DoubleValue;
                }
            }
            catch (System.Exception)
            {
            }
        }
        #endregion
        
        /// <summary>
        /// Clearing the text triggers ValidateInput(false), so CurrentValue changes only if the
        /// unit accepts empty text.
        /// </summary>
        public void Empty()
        {
            this.Text = "";
        }
    }
}
