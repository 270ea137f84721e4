/*
 * Builds WPF DataGrid columns at runtime from ADO.NET DataColumn metadata, in two parallel
 * families whose view-model bindings are rooted at different paths under the proxy's Data object.
 * Each GetDataGridColumn variant reads flags from the column's ExtendedProperties and picks one of
 * these columns: a hidden text column, a lookup combo box column, a check box column, or a
 * template column with separate display and edit templates. It then hands the flags to a styling
 * helper that builds a composite header. The header holds a localized title, in the first family a
 * filter editor, and a right-to-left strip of sort and filter markers plus a per-column command
 * combo box. Bindings into view-model state use the supplied bindingProxy as an explicit Source,
 * and converters and styles are looked up on Application.Current.MainWindow, so the main window
 * must exist when these methods run. A shared right-click handler on headers, and on some cells,
 * toggles a column between auto width and 25 pixels.
 */
using Quavoria.UP.Mvvm.WPF;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Stateless static helpers: nothing is cached between calls, so each call builds new columns,
    /// templates, bindings and styles.
    /// </summary>
    public static class Visuals
    {
        /// <summary>
        /// 2-way binding to DataTableViewModel, DataGridTemplateColumns and DataGridComboBoxColumns
        /// </summary>
        public static DataGridColumn GetDataGridColumn(DataColumn dataColumn, BindingProxy bindingProxy)
        {
            // This text column is only a placeholder; every branch below replaces it.
            DataGridColumn column = new DataGridTextColumn();

            // Each flag stays false when its key is absent, so a column with no extended
            // properties becomes a visible, editable column that is not a lookup.
            bool referenced2Table = false;
            bool isUniqueIndexColumn = false;
            bool isPrimaryKeyColumn = false;
            bool multiSelection = false;

            // Short CLR type name, e.g. "Boolean" for System.Boolean or "String" for
            // System.String, which the type branches below compare against.
            var dataType = dataColumn.DataType.Name;
            var columnName = dataColumn.ColumnName;
            // Indexer binding path used for both the cell value and sorting; for a column named
            // Price this is "[Price]", which reads the row item's value by column name.
            var columnBinding = $"[{dataColumn.ColumnName}]";

            //table name
            string tableName = "";
            // tableName stays empty unless a TableName entry exists; it is only passed on to the
            // header builders.
            if (dataColumn.ExtendedProperties.Count > 0)
            {
                // ExtendedProperties is a Hashtable-based PropertyCollection, so entries come in
                // no fixed order and each key occurs at most once; the independent if checks below
                // make that order irrelevant.
                IDictionaryEnumerator enumerator = dataColumn.ExtendedProperties.GetEnumerator();

                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    // Keys are matched by their ToString text, so a non-string key whose text
                    // equals one of these names is matched too.
                    if (enumerator.Entry.Key.ToString() == "TableName")
                    {
                        // A null value under TableName throws NullReferenceException here.
                        tableName = enumerator.Entry.Value.ToString();
                    }

                    #region columns
                    if (enumerator.Entry.Key.ToString() == "Referenced2Table")
                    {
                        // These unboxing casts require each flag value to be a boxed bool; a
                        // string such as "true" throws InvalidCastException, and a null throws
                        // NullReferenceException.
                        referenced2Table = (bool)enumerator.Entry.Value;
                    }
                    if (enumerator.Entry.Key.ToString() == "IsUniqueIndexColumn")
                    {
                        isUniqueIndexColumn = (bool)enumerator.Entry.Value;
                    }
                    if (enumerator.Entry.Key.ToString() == "IsPrimaryKeyColumn")
                    {
                        isPrimaryKeyColumn = (bool)enumerator.Entry.Value;
                    }
                    if (enumerator.Entry.Key.ToString() == "MultiSelection")
                    {
                        multiSelection = (bool)enumerator.Entry.Value;
                    }
                    #endregion
                }
            }
            // Primary key columns stay in the grid but collapsed, so their value is still bound
            // and sortable while the user never sees it; they get no header and no read-only
            // binding, because the styling call sits only in the else branch.
            if (isPrimaryKeyColumn)
            {
                column = new DataGridTextColumn
                {
                    Binding = new System.Windows.Data.Binding(columnBinding),
                    SortMemberPath = columnBinding,
                    Visibility = Visibility.Collapsed,
                };
            }
            else
            {
                // A column that references another table is shown as a drop-down of that table's
                // rows instead of raw key values; this check comes before the data type checks, so
                // a Boolean reference column still becomes a combo box.
                if (referenced2Table)
                {
                    // Class reference
                    var binding = new System.Windows.Data.Binding(columnBinding)
                    {
                        Converter = Application.Current.MainWindow.TryFindResource("TypeValueConverter") as System.Windows.Data.IValueConverter
                    };
                    // Each cell's value, passed through the TypeValueConverter resource, is
                    // matched against the items' Id and the matching item's DisplayName is shown;
                    // choosing another item writes its Id back through the same binding. A missing
                    // resource makes TryFindResource return null, and the binding then runs
                    // without a converter.
                    var comboBoxColumn = new DataGridComboBoxColumn
                    {
                        ElementStyle = Application.Current.MainWindow.TryFindResource("CBoxStyle") as Style,
                        DisplayMemberPath = $"DisplayName",
                        SelectedValueBinding = binding,
                        SelectedValuePath = "Id",
                        SortMemberPath = columnBinding,
                    };
                    column = comboBoxColumn;

                    // The item list comes from the shared IdNameTableList and passes through the
                    // IdNameTableConverter, which receives the column name as ConverterParameter.
                    // Grid columns are not in the visual tree and inherit no DataContext, so
                    // bindingProxy is named as the Source.
                    System.Windows.Data.Binding myBinding = new("Data.DTableViewModel.IdNameTableList")
                    {
                        Source = bindingProxy,
                        Converter = Application.Current.MainWindow.TryFindResource("IdNameTableConverter") as System.Windows.Data.IValueConverter,
                        ConverterParameter = columnName,
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                    };

                    // BindingOperations is needed because DataGridColumn is a plain
                    // DependencyObject without a SetBinding method of its own.
                    BindingOperations.SetBinding(comboBoxColumn, DataGridComboBoxColumn.ItemsSourceProperty, myBinding);


                }
                else if (dataType == "Boolean")
                {
                    // Boolean columns use the built-in check box column, bound straight to the row
                    // value.
                    column = new DataGridCheckBoxColumn
                    {
                        Binding = new System.Windows.Data.Binding(columnBinding),
                        SortMemberPath = columnBinding,
                    };
                }
                else if (dataType == "datetime")
                {
                    // Template column in which a TextBlock shows the value and a DatePicker
                    // replaces it while the cell is in edit mode.
                    column = new DataGridTemplateColumn
                    {
                        SortMemberPath = columnBinding
                    };

                    //Edit mode
                    DataTemplate cellEditingTemplateDateTime = new DataTemplate();
                    cellEditingTemplateDateTime.DataType = typeof(DatePicker);
                    // The factory describes the control rather than creating it; the grid builds a
                    // fresh DatePicker from it for each cell that enters edit mode.
                    FrameworkElementFactory datePickerFactory = new FrameworkElementFactory(typeof(DatePicker));
                    // HeightProperty only accepts double values, so 20 is converted to 20.0 first;
                    // a boxed int would be rejected by SetValue.
                    datePickerFactory.SetValue(FrameworkElement.HeightProperty, System.Convert.ToDouble(20));
                    // TwoWay with PropertyChanged, so picking a date writes it to the row at once
                    // instead of when the editor loses focus.
                    System.Windows.Data.Binding bindingDatePicker = new System.Windows.Data.Binding(columnBinding)
                    {
                        Mode = System.Windows.Data.BindingMode.TwoWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    };
                    datePickerFactory.SetBinding(DatePicker.SelectedDateProperty, bindingDatePicker);

                    //Normal mode
                    DataTemplate cellTemplateLabel = new DataTemplate();
                    cellTemplateLabel.DataType = typeof(TextBlock);
                    FrameworkElementFactory lblFactoryConnect = new FrameworkElementFactory(typeof(TextBlock));
                    System.Windows.Data.Binding bindingControlValueConnect = new System.Windows.Data.Binding(columnBinding);
                    // TextBlock.Text binds one way by default, so display cells never write back
                    // to the row.
                    lblFactoryConnect.SetBinding(TextBlock.TextProperty, bindingControlValueConnect);

                    // The factories are attached after their bindings are set; a template is
                    // sealed on first use and can no longer be changed after that.
                    cellEditingTemplateDateTime.VisualTree = datePickerFactory;
                    cellTemplateLabel.VisualTree = lblFactoryConnect;

                    ((DataGridTemplateColumn)column).CellEditingTemplate = cellEditingTemplateDateTime;
                    ((DataGridTemplateColumn)column).CellTemplate = cellTemplateLabel;
                }
                else
                {
                    // Fallback for all other types: a TextBlock for display and a TextBox for
                    // editing, both bound to the same indexer path.
                    column = new DataGridTemplateColumn
                    {
                        SortMemberPath = columnBinding

                    };

                    //Normal mode
                    DataTemplate cellTemplateLabel = new DataTemplate();
                    cellTemplateLabel.DataType = typeof(TextBlock);
                    FrameworkElementFactory lblFactoryConnect = new FrameworkElementFactory(typeof(TextBlock));
                    System.Windows.Data.Binding bindingControlValueConnect = new System.Windows.Data.Binding(columnBinding);
                    // Display cells only read the value; writing back happens through the editing
                    // template below.
                    lblFactoryConnect.SetBinding(TextBlock.TextProperty, bindingControlValueConnect);


                    // Edit mode
                    DataTemplate cellEditingTemplate2 = new DataTemplate();
                    cellEditingTemplate2.DataType = typeof(TextBox);
                    FrameworkElementFactory txtFactoryConnect = new FrameworkElementFactory(typeof(TextBox));
                    System.Windows.Data.Binding bindingControlValueConnect2 = new System.Windows.Data.Binding(columnBinding);
                    // TextBox.Text binds two-way by default with a LostFocus trigger, so an edit
                    // reaches the row when the editor loses focus or the grid commits the cell.
                    txtFactoryConnect.SetBinding(TextBox.TextProperty, bindingControlValueConnect2);

                    cellTemplateLabel.VisualTree = lblFactoryConnect;
                    // Each template gets its own factory, so display and edit mode build separate
                    // control instances.
                    cellEditingTemplate2.VisualTree = txtFactoryConnect;

                    ((DataGridTemplateColumn)column).CellTemplate = cellTemplateLabel;
                    ((DataGridTemplateColumn)column).CellEditingTemplate = cellEditingTemplate2;

                }

                // Only visible columns get here; the helper applies read-only handling, the header
                // and the header style using the flags gathered above.
                SetColumnBindingAndStyle(column, tableName, columnName, multiSelection, referenced2Table, isUniqueIndexColumn, dataType, bindingProxy);

            }
            // The column is returned unattached; it only renders once it is added to a DataGrid's
            // Columns.
            return column;
        }

        /// <summary>
        /// Gives unique index columns a fixed read-only state with their own cell look, binds the
        /// read-only state of all other columns, and then gives every column the composite header
        /// and a header style.
        /// </summary>
        private static void SetColumnBindingAndStyle(DataGridColumn column, string tableName, string columnName, bool multiSelection, bool isReferenced2Table, bool isUniqueIndexColumn, string dataType, BindingProxy bindingProxy)
        {
            if (isUniqueIndexColumn)
            {
                // A local value fixes these columns as read-only, so the Data.IsEnabled binding
                // used for other columns does not apply to them.
                column.IsReadOnly = true;
                // The cell style also wires up the right-click width toggle, so cells of these
                // columns respond to it as well as their header.
                column.CellStyle = DefineCellStyle();
                SetBindingForDisplayIndex(column, tableName, columnName, bindingProxy);
            }
            else
            {
                // Other columns take IsReadOnly from a binding instead, so their editability
                // follows the proxy's Data.IsEnabled value at runtime.
                SetBindingForIsEnabled(column, bindingProxy);
            }

            // Header accepts any content; here it is a panel of controls built for this column,
            // and HeaderStyle top-aligns and stretches it.
            column.Header = CreateColumnHeader(tableName, columnName, multiSelection, isReferenced2Table, dataType, bindingProxy);
            column.HeaderStyle = DefineColumnHeaderStyle();
        }

        private static void SetBindingForDisplayIndex(DataGridColumn column, string tableName, string columnName, BindingProxy bindingProxy)
        {
        }

        /// <summary>
        /// Binds the column's IsReadOnly to Data.IsEnabled on the proxy through the
        /// ToggleBoolConverter resource; the binding is one way, so the column never writes back.
        /// </summary>
        private static void SetBindingForIsEnabled(DataGridColumn column, BindingProxy bindingProxy)
        {
            System.Windows.Data.Binding myBinding = new("Data.IsEnabled")
            {
                Source = bindingProxy,
                Mode = System.Windows.Data.BindingMode.OneWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Converter = Application.Current.MainWindow.TryFindResource("ToggleBoolConverter") as System.Windows.Data.IValueConverter
            };
            // Set through BindingOperations for the same reason as ItemsSource above: columns have
            // no SetBinding of their own.
            BindingOperations.SetBinding(column, DataGridColumn.IsReadOnlyProperty, myBinding);
        }

        /// <summary>
        /// Creates the content of a column header
        /// </summary>
        private static object CreateColumnHeader(string tableName, string columnName, bool multipleSelection, bool isReferenced2Table, string dataType, BindingProxy bindingProxy)
        {
            // The panel stacks three rows from top to bottom: the title, a filter editor chosen by
            // column kind, and a strip with the sort and filter markers and the command combo box.
            var stackPanel = new StackPanel();

            //Header name
            string headerName = Utility.GetLocalizedString("DatabaseColumn_" + columnName.Split('-').Last());
            // The lookup key uses only the text after the last '-': for "Orders-CustomerId" the
            // key is "DatabaseColumn_CustomerId", and a name with no '-' is used whole. A null or
            // empty result falls back to that same suffix as raw text.
            if (string.IsNullOrEmpty(headerName))
            {
                headerName = columnName.Split('-').Last();
            }
            // The bottom margin of 5 separates the title from the filter editor below it.
            var textBlock = new TextBlock
            {
                Text = headerName,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 5)
            };

            stackPanel.Children.Add(textBlock);

            // Lookup columns filter with a combo box of the referenced table's rows; other columns
            // get a check box for Boolean data and a text box otherwise.
            if (isReferenced2Table)
            {

                // The single-select style is the default and MultiSelection swaps in the
                // multi-select one; if a key is missing the lookup yields null and the combo box
                // keeps its default style.
                var style = Application.Current.MainWindow.TryFindResource("SingleSelectComboBox2") as Style;

                if (multipleSelection)
                {
                    style = Application.Current.MainWindow.TryFindResource("MultiSelectComboBox2") as Style;
                }

                // IsEditable together with IsReadOnly shows the selection in a text area the user
                // cannot type into; right-to-left flow mirrors the layout, so the drop-down arrow
                // sits on the left.
                var cb = new ComboBox
                {
                    FontSize = 11,
                    Height = 20,
                    Style = style,
                    DisplayMemberPath = $"DisplayName",
                    IsEditable = true,
                    IsReadOnly = true,
                    //This colorsthe text
                    Foreground = Brushes.White,
                    FlowDirection = FlowDirection.RightToLeft
                };
                // Same IdNameTableList source as the cell combo box, but passed through the
                // IdNameTableViewConverter, again with the column name as ConverterParameter.
                System.Windows.Data.Binding myBinding = new("Data.DTableViewModel.IdNameTableList")
                {
                    Source = bindingProxy,
                    Converter = Application.Current.MainWindow.TryFindResource("IdNameTableViewConverter") as System.Windows.Data.IValueConverter,
                    ConverterParameter = columnName,
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                };

                // ComboBox is a FrameworkElement, so it can call SetBinding directly, unlike the
                // column objects.
                cb.SetBinding(ItemsControl.ItemsSourceProperty, myBinding);
                stackPanel.Children.Add(cb);
            }
            else
            {
                // The filter value sits in DataViewStateCollection.IndexList under the column
                // name, so each header edits only its own column's entry.
                if (dataType == "Boolean")
                {
                    var checkBox = new CheckBox
                    {
                        Height = 20,
                        Margin = new Thickness(10, 0, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    // TwoWay with PropertyChanged: each click on the check box writes FilterValue
                    // at once.
                    System.Windows.Data.Binding myBinding = new($"Data.DTableViewModel.DataViewStateCollection.IndexList[{columnName}].FilterValue")
                    {
                        Source = bindingProxy,
                        Mode = System.Windows.Data.BindingMode.TwoWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    };

                    checkBox.SetBinding(ToggleButton.IsCheckedProperty, myBinding);
                    stackPanel.Children.Add(checkBox);
                }
                else
                {
                    var textBox = new TextBox
                    {
                        Height = 20,
                        MinWidth = 60,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        FontSize = 11
                    };

                    // Each keystroke writes the text to FilterValue at once, instead of when the
                    // box loses focus.
                    System.Windows.Data.Binding myBinding = new($"Data.DTableViewModel.DataViewStateCollection.IndexList[{columnName}].FilterValue")
                    {
                        Source = bindingProxy,
                        Mode = System.Windows.Data.BindingMode.TwoWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    };

                    textBox.SetBinding(TextBox.TextProperty, myBinding);
                    stackPanel.Children.Add(textBox);
                }
            }

            //Dock panel - sort and filter labels, command combo
            var dockPanel = new DockPanel
            {
                Margin = new Thickness(0, 5, 0, 0),
                LastChildFill = true,
                FlowDirection = FlowDirection.RightToLeft,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            //Sort Label
            var sortLabel = new Label
            {
                BorderThickness = new Thickness(1),
                Background = Brushes.Yellow,
                Content = "S",
                Height = 20,
                Width = 20,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 2.5, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                FontSize = 11,
                FontWeight = FontWeights.Bold
            };

            // The S marker's visibility follows this column's IsSorted value through the
            // VisibilityBoolConverter resource; its fixed 20 by 20 size keeps it square beside the
            // combo box.
            System.Windows.Data.Binding visibilityBindingSort = new($"Data.DTableViewModel.DataViewStateCollection.IndexList[{columnName}].IsSorted")
            {
                Source = bindingProxy,
                Converter = Application.Current.MainWindow.TryFindResource("VisibilityBoolConverter") as System.Windows.Data.IValueConverter,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            sortLabel.SetBinding(UIElement.VisibilityProperty, visibilityBindingSort);

            //Filter Label
            var filterLabel = new Label
            {
                BorderThickness = new Thickness(1),
                Background = Brushes.OrangeRed,
                Content = "F",
                Height = 20,
                Width = 20,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 2.5, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                FontSize = 11,
                FontWeight = FontWeights.Bold
            };
            // The F marker works the same way, driven by this column's IsFiltered value.
            System.Windows.Data.Binding visibilityBindingFilter = new($"Data.DTableViewModel.DataViewStateCollection.IndexList[{columnName}].IsFiltered")
            {
                Source = bindingProxy,
                Converter = Application.Current.MainWindow.TryFindResource("VisibilityBoolConverter") as System.Windows.Data.IValueConverter,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            filterLabel.SetBinding(UIElement.VisibilityProperty, visibilityBindingFilter);

            // Children dock left by default, and right-to-left flow turns that into the right
            // edge: S sits rightmost, F sits next to it, and the command combo box fills the
            // remaining width to the left.
            dockPanel.Children.Add(sortLabel);
            dockPanel.Children.Add(filterLabel);
            // The command combo box must be added last, because LastChildFill stretches only the
            // final child.
            dockPanel.Children.Add(CreateCommandComboBox(tableName, columnName, bindingProxy));
            stackPanel.Children.Add(dockPanel);

            // Returned as object because DataGridColumn.Header accepts any content.
            return stackPanel;
        }

        /// <summary>
        /// Builds the per-column command picker, whose items, selection and shown text are all
        /// bound to this column's entry in CommandCollection; pressing Enter runs a shared command
        /// with the column name.
        /// </summary>
        private static ComboBox CreateCommandComboBox(string tableName, string columnName, BindingProxy bindingProxy)
        {
            // Editable but read-only, so the text area shows the selected command's Name without
            // accepting typing, and DisplayMemberPath shows each list item's Name.
            var comboBox = new ComboBox
            {
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemContainerStyle = Application.Current.MainWindow.TryFindResource("ComboBoxItemStyle2") as Style,
                DisplayMemberPath = "Name",
                IsEditable = true,
                IsReadOnly = true,
                //This colorsthe text
                Foreground = Brushes.Black,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.White,
                Height = 20,
                Margin = new Thickness(0),
                FlowDirection = FlowDirection.RightToLeft
            };

            //input key enter
            var enterKey = new KeyBinding();
            // Enter pressed while the combo box has keyboard focus runs EnterCommand, and the
            // column name passed as CommandParameter identifies which column fired it.
            enterKey.Key = Key.Enter;
            System.Windows.Data.Binding commandBindingEnter = new("Data.DTableViewModel.EnterCommand")
            {
                Source = bindingProxy
            };

            enterKey.CommandParameter = columnName;
            // Input bindings are not in the visual tree either, so the Command is bound with an
            // explicit Source; while EnterCommand resolves to null, the key does nothing.
            BindingOperations.SetBinding(enterKey, KeyBinding.CommandProperty, commandBindingEnter);
            comboBox.InputBindings.Add(enterKey);

            // One-way: the list only flows from CommandCollection to the combo box.
            System.Windows.Data.Binding myBinding = new($"Data.DTableViewModel.CommandCollection[{columnName}].Commands")
            {
                Source = bindingProxy,
                Mode = System.Windows.Data.BindingMode.OneWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, myBinding);

            // No mode is given, and Selector.SelectedItem binds two-way by default, so picking an
            // item sets SelectedCommand and a change to SelectedCommand moves the selection.
            System.Windows.Data.Binding myBindingSelectedCommand = new($"Data.DTableViewModel.CommandCollection[{columnName}].SelectedCommand")
            {
                Source = bindingProxy,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            comboBox.SetBinding(Selector.SelectedItemProperty, myBindingSelectedCommand);

            // Text follows SelectedCommand.Name one way; while SelectedCommand is null the path
            // yields no value and the text shows empty.
            System.Windows.Data.Binding myBindingSelectedCommandName = new($"Data.DTableViewModel.CommandCollection[{columnName}].SelectedCommand.Name")
            {
                Source = bindingProxy,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Mode = System.Windows.Data.BindingMode.OneWay
            };

            comboBox.SetBinding(ComboBox.TextProperty, myBindingSelectedCommandName);

            return comboBox;
        }

        /// <summary>
        /// Builds a new style on each call, targeting DataGridColumnHeader; it hooks up the
        /// right-click width toggle and aligns the content to the top, stretched across the header
        /// width, so the stacked title and controls fill the header.
        /// </summary>
        private static Style DefineColumnHeaderStyle()
        {
            return new(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                Setters =
                    {
                        new EventSetter(Button.PreviewMouseDownEvent, new MouseButtonEventHandler(Button_PreviewMouseDown)),
                        new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Top),
                        new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                    },
            };
        }

        /// <summary>
        /// Cell style for unique index columns: light gray background, a transparent one-pixel
        /// border, vertically centred content and the same right-click handler. The DataGrid
        /// setters name the shared Control properties, so they apply to the cell itself.
        /// </summary>
        private static Style DefineCellStyle()
        {
            return new(typeof(DataGridCell))
            {
                Setters =
                 {
                     new EventSetter(Button.PreviewMouseDownEvent, new MouseButtonEventHandler(Button_PreviewMouseDown)),
                     new Setter(DataGridCell.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                     new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center),
                     new Setter(DataGrid.BackgroundProperty, Brushes.LightGray),
                     new Setter(DataGrid.BorderBrushProperty, Brushes.Transparent),
                     new Setter(DataGrid.BorderThicknessProperty, new Thickness(1)),
                 }
            };
        }

        /// <summary>
        /// Shared handler for the header and cell styles, where sender is the element the style is
        /// on. It acts only on a right-button press and does not mark the event handled, so other
        /// handlers still see the click.
        /// </summary>
        private static void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Resolves the column from either a header or a cell; any other sender leaves it
                // null and the handler returns.
                var clickedColumn = (sender as System.Windows.Controls.Primitives.DataGridColumnHeader)?.Column ?? (sender as DataGridCell)?.Column;
                if (clickedColumn == null)
                    return;
                // An Auto column shrinks to 25 pixels, and any other width, including star or a
                // fixed 25, goes back to Auto, so repeated right-clicks alternate between 25 and
                // Auto.
                if (clickedColumn.Width.IsAuto)
                    clickedColumn.Width = 25;
                else
                    clickedColumn.Width = DataGridLength.Auto;
            }
        }

        /// <summary>
        /// Second column builder using the same case selection. It differs in hiding IsIdentity
        /// columns rather than primary key columns, in rooting view-model bindings directly at Data
        /// rather than Data.DTableViewModel, in writing text edits on every keystroke, and in using
        /// a header without a filter editor.
        /// </summary>
        public static DataGridColumn GetDataGridColumn2(DataColumn dataColumn, BindingProxy bindingProxy)
        {
            DataGridColumn column = new DataGridTextColumn();

            bool referenced2Table = false;
            bool isUniqueIndexColumn = false;
            bool isPrimaryKeyColumn = false;
            bool multiSelection = false;
            // Read like the other flags; here this flag, not IsPrimaryKeyColumn, decides whether
            // the column is hidden.
            bool isIdentity = false;

            var dataType = dataColumn.DataType.Name;
            var columnName = dataColumn.ColumnName;
            var columnBinding = $"[{dataColumn.ColumnName}]";

            //table name
            string tableName = "";
            if (dataColumn.ExtendedProperties.Count > 0)
            {
                IDictionaryEnumerator enumerator = dataColumn.ExtendedProperties.GetEnumerator();

                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Entry.Key.ToString() == "TableName")
                    {
                        tableName = enumerator.Entry.Value.ToString();
                    }

                    #region columns
                    if (enumerator.Entry.Key.ToString() == "Referenced2Table")
                    {
                        referenced2Table = (bool)enumerator.Entry.Value;
                    }
                    if (enumerator.Entry.Key.ToString() == "IsUniqueIndexColumn")
                    {
                        isUniqueIndexColumn = (bool)enumerator.Entry.Value;
                    }
                    if (enumerator.Entry.Key.ToString() == "IsPrimaryKeyColumn")
                    {
                        isPrimaryKeyColumn = (bool)enumerator.Entry.Value;
                    }
                    if (enumerator.Entry.Key.ToString() == "MultiSelection")
                    {
                        multiSelection = (bool)enumerator.Entry.Value;
                    }
                    if (enumerator.Entry.Key.ToString() == "IsIdentity")
                    {
                        isIdentity = (bool)enumerator.Entry.Value;
                    }
                    #endregion
                }
            }
            // Identity columns are collapsed and skip header setup, just as key columns are in
            // GetDataGridColumn.
            if (isIdentity)
            {
                column = new DataGridTextColumn
                {
                    Binding = new System.Windows.Data.Binding(columnBinding),
                    SortMemberPath = columnBinding,
                    Visibility = Visibility.Collapsed,
                };
            }
            else
            {
                if (referenced2Table)
                {
                    // Class reference
                    var binding = new System.Windows.Data.Binding(columnBinding)
                    {
                        Converter = Application.Current.MainWindow.TryFindResource("TypeValueConverter") as System.Windows.Data.IValueConverter
                    };
                    var comboBoxColumn = new DataGridComboBoxColumn
                    {
                        ElementStyle = Application.Current.MainWindow.TryFindResource("CBoxStyle") as Style,
                        DisplayMemberPath = $"DisplayName",
                        SelectedValueBinding = binding,
                        SelectedValuePath = "Id",
                        SortMemberPath = columnBinding,
                    };
                    column = comboBoxColumn;

                    // The item list path starts at Data.IdNameTableList rather than the
                    // DTableViewModel path, so the proxy's Data must expose the list itself.
                    System.Windows.Data.Binding myBinding = new("Data.IdNameTableList")
                    {
                        Source = bindingProxy,
                        Converter = Application.Current.MainWindow.TryFindResource("IdNameTableConverter") as System.Windows.Data.IValueConverter,
                        ConverterParameter = columnName,
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                    };
                    BindingOperations.SetBinding(comboBoxColumn, DataGridComboBoxColumn.ItemsSourceProperty, myBinding);


                }
                else if (dataType == "Boolean")
                {
                    column = new DataGridCheckBoxColumn
                    {
                        Binding = new System.Windows.Data.Binding(columnBinding),
                        SortMemberPath = columnBinding,
                    };
                }
                else if (dataType == "datetime")
                {
                    // Display uses a TextBlock, and edit mode builds a DatePicker 20 pixels high.
                    column = new DataGridTemplateColumn
                    {
                        SortMemberPath = columnBinding
                    };

                    //Edit mode
                    var cellEditingTemplateDateTime = new DataTemplate();
                    cellEditingTemplateDateTime.DataType = typeof(DatePicker);
                    var datePickerFactory = new FrameworkElementFactory(typeof(DatePicker));
                    datePickerFactory.SetValue(FrameworkElement.HeightProperty, System.Convert.ToDouble(20));

                    //Normal mode
                    var cellTemplateLabel = new DataTemplate();
                    cellTemplateLabel.DataType = typeof(TextBlock);
                    var lblFactoryConnect = new FrameworkElementFactory(typeof(TextBlock));
                    var bindingControlValueConnect = new System.Windows.Data.Binding(columnBinding);
                    lblFactoryConnect.SetBinding(TextBlock.TextProperty, bindingControlValueConnect);

                    cellEditingTemplateDateTime.VisualTree = datePickerFactory;
                    cellTemplateLabel.VisualTree = lblFactoryConnect;

                    ((DataGridTemplateColumn)column).CellEditingTemplate = cellEditingTemplateDateTime;
                    ((DataGridTemplateColumn)column).CellTemplate = cellTemplateLabel;
                }
                else
                {
                    column = new DataGridTemplateColumn
                    {
                        SortMemberPath = columnBinding
                    };

                    //Normal mode
                    var cellTemplateLabel = new DataTemplate();
                    cellTemplateLabel.DataType = typeof(TextBlock);
                    var lblFactoryConnect = new FrameworkElementFactory(typeof(TextBlock));
                    var bindingControlValueConnect = new System.Windows.Data.Binding(columnBinding);
                    lblFactoryConnect.SetBinding(TextBlock.TextProperty, bindingControlValueConnect);


                    // Edit mode
                    var cellEditingTemplate2 = new DataTemplate();
                    cellEditingTemplate2.DataType = typeof(TextBox);
                    var txtFactoryConnect = new FrameworkElementFactory(typeof(TextBox));
                    var bindingControlValueConnect2 = new System.Windows.Data.Binding(columnBinding);
                    // PropertyChanged makes every keystroke in the editor write to the row,
                    // instead of the TextBox default of waiting until focus is lost.
                    bindingControlValueConnect2.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                    txtFactoryConnect.SetBinding(TextBox.TextProperty, bindingControlValueConnect2);

                    cellTemplateLabel.VisualTree = lblFactoryConnect;
                    cellEditingTemplate2.VisualTree = txtFactoryConnect;

                    ((DataGridTemplateColumn)column).CellTemplate = cellTemplateLabel;
                    ((DataGridTemplateColumn)column).CellEditingTemplate = cellEditingTemplate2;

                }

                // This helper adds only the header and header style.
                SetColumnBindingAndStyle2(column, tableName, columnName, multiSelection, referenced2Table, isUniqueIndexColumn, dataType, bindingProxy);
            }
            return column;
        }

        /// <summary>
        /// Sets only the header content and style; IsReadOnly is not bound, so editability follows
        /// the column default and the grid's own IsReadOnly.
        /// </summary>
        private static void SetColumnBindingAndStyle2(DataGridColumn column, string tableName, string columnName, bool multiSelection, bool isReferenced2Table, bool isUniqueIndexColumn, string dataType, BindingProxy bindingProxy)
        {
            column.Header = CreateColumnHeader2(tableName, columnName, multiSelection, isReferenced2Table, dataType, bindingProxy);
            column.HeaderStyle = DefineColumnHeaderStyle2();
        }

        /// <summary>
        /// Header with the localized title and the sort, filter and command strip, but no filter
        /// editor row; its bindings are rooted at Data.DataViewStateCollection.
        /// </summary>
        private static object CreateColumnHeader2(string tableName, string columnName, bool multipleSelection, bool isReferenced2Table, string dataType, BindingProxy bindingProxy)
        {
            var stackPanel = new StackPanel();

            //Header name
            string headerName = Utility.GetLocalizedString("DatabaseColumn_" + columnName.Split('-').Last());
            // Same fallback as in CreateColumnHeader: the text after the last '-' is shown when no
            // localized string is found.
            if (string.IsNullOrEmpty(headerName))
            {
                headerName = columnName.Split('-').Last();
            }
            var textBlock = new TextBlock
            {
                Text = headerName,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 5)
            };

            stackPanel.Children.Add(textBlock);

            //Dock panel - sort and filter labels, command combo
            var dockPanel = new DockPanel
            {
                Margin = new Thickness(0, 5, 0, 0),
                LastChildFill = true,
                FlowDirection = FlowDirection.RightToLeft,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            //Sort Label
            var sortLabel = new Label
            {
                BorderThickness = new Thickness(1),
                Background = Brushes.Yellow,
                Content = "S",
                Height = 20,
                Width = 20,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 2.5, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                FontSize = 11,
                FontWeight = FontWeights.Bold
            };

            // The path is indexed by column name, one level shallower than in CreateColumnHeader
            // because it lacks the DTableViewModel step.
            System.Windows.Data.Binding visibilityBindingSort = new($"Data.DataViewStateCollection.IndexList[{columnName}].IsSorted")
            {
                Source = bindingProxy,
                Converter = Application.Current.MainWindow.TryFindResource("VisibilityBoolConverter") as System.Windows.Data.IValueConverter,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            sortLabel.SetBinding(UIElement.VisibilityProperty, visibilityBindingSort);

            //Filter Label
            var filterLabel = new Label
            {
                BorderThickness = new Thickness(1),
                Background = Brushes.OrangeRed,
                Content = "F",
                Height = 20,
                Width = 20,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 2.5, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                FontSize = 11,
                FontWeight = FontWeights.Bold
            };
            System.Windows.Data.Binding visibilityBindingFilter = new($"Data.DataViewStateCollection.IndexList[{columnName}].IsFiltered")
            {
                Source = bindingProxy,
                Converter = Application.Current.MainWindow.TryFindResource("VisibilityBoolConverter") as System.Windows.Data.IValueConverter,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            filterLabel.SetBinding(UIElement.VisibilityProperty, visibilityBindingFilter);

            dockPanel.Children.Add(sortLabel);
            dockPanel.Children.Add(filterLabel);
            // Added last so that LastChildFill stretches the command combo box across the
            // remaining width.
            dockPanel.Children.Add(CreateCommandComboBox2(tableName, columnName, bindingProxy));
            stackPanel.Children.Add(dockPanel);

            return stackPanel;
        }

        /// <summary>
        /// The same command picker as CreateCommandComboBox, with paths rooted at Data and the
        /// ComboBoxItemStyle resource for its items.
        /// </summary>
        private static ComboBox CreateCommandComboBox2(string tableName, string columnName, BindingProxy bindingProxy)
        {
            var comboBox = new ComboBox
            {
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemContainerStyle = Application.Current.MainWindow.TryFindResource("ComboBoxItemStyle") as Style,
                DisplayMemberPath = "Name",
                IsEditable = true,
                IsReadOnly = true,
                //This colorsthe text
                Foreground = Brushes.Black,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.White,
                Height = 20,
                Margin = new Thickness(0),
                FlowDirection = FlowDirection.RightToLeft
            };

            //input key enter
            var enterKey = new KeyBinding();
            enterKey.Key = Key.Enter;
            // EnterCommand is looked up on Data directly, and the column name is still passed as
            // CommandParameter.
            System.Windows.Data.Binding commandBindingEnter = new("Data.EnterCommand")
            {
                Source = bindingProxy
            };

            enterKey.CommandParameter = columnName;
            BindingOperations.SetBinding(enterKey, KeyBinding.CommandProperty, commandBindingEnter);
            comboBox.InputBindings.Add(enterKey);

            System.Windows.Data.Binding myBinding = new($"Data.CommandCollection[{columnName}].Commands")
            {
                Source = bindingProxy,
                Mode = System.Windows.Data.BindingMode.OneWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, myBinding);

            // Binds two-way through the SelectedItem default, as in CreateCommandComboBox.
            System.Windows.Data.Binding myBindingSelectedCommand = new($"Data.CommandCollection[{columnName}].SelectedCommand")
            {
                Source = bindingProxy,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };

            comboBox.SetBinding(Selector.SelectedItemProperty, myBindingSelectedCommand);

            System.Windows.Data.Binding myBindingSelectedCommandName = new($"Data.CommandCollection[{columnName}].SelectedCommand.Name")
            {
                Source = bindingProxy,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Mode = System.Windows.Data.BindingMode.OneWay
            };

            comboBox.SetBinding(ComboBox.TextProperty, myBindingSelectedCommandName);

            return comboBox;
        }

        /// <summary>
        /// Same setters as DefineColumnHeaderStyle, built as a separate instance for the second
        /// family of columns.
        /// </summary>
        private static Style DefineColumnHeaderStyle2()
        {
            return new(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                Setters =
                    {
                        new EventSetter(Button.PreviewMouseDownEvent, new MouseButtonEventHandler(Button_PreviewMouseDown)),
                        new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Top),
                        new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                    },
            };
        }
    }
}
