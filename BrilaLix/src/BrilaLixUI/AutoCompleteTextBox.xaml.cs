/*
 * Hosts an editable WPF ComboBox that filters a stored suggestion list as the user types. Once the
 * control loads, the constructor hooks the template's inner text box. Each text change then
 * rebuilds the combo box items from the list given to AddSuggestions, and the drop-down opens only
 * when at least one entry matches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrilaLix.Common;



namespace BrilaLix.BrilaLixUI
{
    public partial class AutoCompleteTextBox : UserControl
    {
        /// <summary>
        /// Suggestions searched on each keystroke; AddSuggestions replaces them, never merges.
        /// </summary>
        List<string> mListData = new List<string>();


        public AutoCompleteTextBox()
        {
            InitializeComponent();
            mAutoComboBox.IsDropDownOpen = false;
            mAutoComboBox.Loaded += delegate
            {
                // The inner text box exists only after the template is applied, so it is looked up
                // on Loaded rather than in the constructor.
                TextBox editTextBox = mAutoComboBox.Template.FindName("PART_EditableTextBox", mAutoComboBox) as TextBox;
                if (editTextBox != null)
                {
                    editTextBox.TextChanged += EditTextBox_TextChanged;
                }
            };

            mAutoComboBox.DropDownOpened += MAutoComboBox_DropDownOpened;
        }


        private void EditTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text written while the Down key is held comes from moving through the list, so it is
            // not refiltered and the shown items stay as they are.
            if (Keyboard.IsKeyDown(Key.Down))
            {
                e.Handled = true;
                return;
            }

            TextBox editTextBox = sender as TextBox;
            mAutoComboBox_TextChanged(editTextBox.Text);
        }

        private void MAutoComboBox_DropDownOpened(object sender, EventArgs e)
        {
            mAutoComboBox.SelectedItem = null;
        }

        public void AddItems(string key)
        {
            ComboBoxItem cbItem = new ComboBoxItem();
            cbItem.Content = key;
            mAutoComboBox.Items.Add(cbItem);
        }

        public void AddSuggestions(List<string> listOfSuggestions)
        {
            mListData.Clear();
            // A copy of the given list is kept and searched on every text change, so the clear
            // above never empties the caller's list.
            mListData = new List<string>(listOfSuggestions);
        }

        void mAutoComboBox_TextChanged(string selectedValue)
        {
            bool canPopulate = false;
            if (string.IsNullOrEmpty(selectedValue))
            {
                mAutoComboBox.IsDropDownOpen = false;
            }
            // Items are rebuilt from scratch on each change; matching is a case-insensitive prefix
            // test, e.g. "Br" matches "brila" but not "abr".
            mAutoComboBox.Items.Clear();
            foreach (String listData in mListData)
            {
                if (listData.ToLower().StartsWith(selectedValue.ToLower()))
                {
                    AddItems(listData);
                    canPopulate = true;
                }
            }

            if (canPopulate)
            {
                mAutoComboBox.IsDropDownOpen = true;
            }
            else
            {
                mAutoComboBox.IsDropDownOpen = false;
            }
        }
    }
}
