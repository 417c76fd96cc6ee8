/*
 * A find-and-replace dialog that does no searching itself: its Find, Replace and Replace All
 * buttons add the entered texts to the combo boxes' drop-down history and then raise FindNext,
 * Replace or ReplaceAll with empty event args, so subscribers do the actual work. Activating the
 * window raises GetFocus. Closing or cancelling only hides the window, so the same instance and
 * its history lists can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ManagementTools
{
    /// <summary>
    /// Interaktionslogik für FindAndReplace.xaml
    /// </summary>
    public partial class FindAndReplace : Window
    {
        public event FindNextEventHandler FindNext;
        public event ReplaceEventHandler Replace;
        public event ReplaceAllEventHandler ReplaceAll;
        public event GetFocusEventHandler GetFocus;

        public FindAndReplace() {
            InitializeComponent();
            // Editable combo boxes let the user type new text. Pressing Enter stores that text in
            // the drop-down list but does not raise any event.
            cboFind.IsEditable = true;
            cboFind.KeyUp += cboFind_KeyUp;
            cboReplace.IsEditable = true;
            cboReplace.KeyUp += cboReplace_KeyUp;
        }

        private void cboReplace_KeyUp(object sender, KeyEventArgs e) {
            // Passing the event to OnKeyUp keeps the base window's key handling running. The
            // Contains check stops the same text from being listed twice.
            OnKeyUp(e);
            if (e.Key == Key.Enter || e.Key == Key.Return) {
                if (!cboReplace.Items.Contains(cboReplace.Text))
                    cboReplace.Items.Add(cboReplace.Text);
            }
        }

        private void cboFind_KeyUp(object sender, KeyEventArgs e) {
            OnKeyUp(e);
            if (e.Key == Key.Enter || e.Key == Key.Return) {
                if (!cboFind.Items.Contains(cboFind.Text))
                    cboFind.Items.Add(cboFind.Text);
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e) {
            // FindName looks up the close button and drag border by name in the window's control
            // template. The null checks let a template without them load without error.
            Button button = Template.FindName("BnClose", this) as Button;
            if (button != null) {
                button.Click += new RoutedEventHandler(this.CloseClick);
            }
            Border border = Template.FindName("DummyTitleBar", this) as Border;
            if (border != null) {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(this.TitleBarDrag);
            }
        }

        private void TitleBarDrag(object sender, MouseButtonEventArgs e) {
            // DragMove moves the window while the left button stays down, so the template's border
            // acts as the title bar.
            DragMove();
        }

        private void CloseClick(object sender, RoutedEventArgs e) {
            Hide();
        }

        private void buttonFind_Click(object sender, RoutedEventArgs e) {
            // An empty search text raises nothing. The replacement text may be empty, and an empty
            // entry is still added to its history.
            if (cboFind.Text != "") {
                if (!cboFind.Items.Contains(cboFind.Text))
                    cboFind.Items.Add(cboFind.Text);
                OnFindNext();
            }
        }

        private void buttonReplace_Click(object sender, RoutedEventArgs e) {
            if (cboFind.Text != "") {
                if (!cboFind.Items.Contains(cboFind.Text))
                    cboFind.Items.Add(cboFind.Text);
                if (!cboReplace.Items.Contains(cboReplace.Text))
                    cboReplace.Items.Add(cboReplace.Text);

                OnReplace();
            }
        }

        private void buttonReplaceAll_Click(object sender, RoutedEventArgs e) {
            if (cboFind.Text != "") {
                if (!cboFind.Items.Contains(cboFind.Text))
                    cboFind.Items.Add(cboFind.Text);
                if (!cboReplace.Items.Contains(cboReplace.Text))
                    cboReplace.Items.Add(cboReplace.Text);

                OnReplaceAll();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e) {
            Hide();
        }

        /// <summary>
        /// Each On method raises its event only when it has subscribers. Being protected virtual,
        /// these methods let a subclass intercept them.
        /// </summary>
        protected virtual void OnFindNext() {
            FindNext?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnReplace() {
            Replace?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnReplaceAll() {
            ReplaceAll?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void OnGetFocus() {
            GetFocus?.Invoke(this, EventArgs.Empty);
        }

        private void Window_Activated(object sender, EventArgs e) {
            OnGetFocus();
        }
    }
}
