/*
 * Backs a form that chooses which outputs a port sends. The constructor splits the port's
 * comma-separated Outputs string into SelectedOutputList, then builds AvOutputList from the
 * OutputProxy list; it offers outputs that are free and those taken off this port during the
 * session, filtered for LAN ports. The add, remove and selection handlers are wired from the view.
 * They move names between the two observable lists and record removals in removedOutputs. This
 * view model writes nothing to the port or to the proxies until AcceptChanges, which resets the
 * PortNo of removed outputs, stamps the port name on the selected ones and rebuilds the port's
 * Outputs string. Depth and the configure button can open a form loaded by reflection, and the
 * outputs it reports are added to the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Text;
using System.Windows.Controls;
using Lornevia.SensorIoManagement;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// RefreshAvOutputList, OpenConfigureForm and AcceptChanges all read currentPort without a null
    /// check, so a port is needed whenever the output list has entries.
    /// </summary>
    public class SelectOutputFormViewModel : FormBaseViewModel
    {
        /// <summary>
        /// Entries equal to "-" are skipped, because AcceptChanges writes "-" for an empty
        /// selection. For example, "A,B" selects A and B, and "-" selects nothing.
        /// </summary>
        public SelectOutputFormViewModel(IPortProxy ipp, List<OutputProxy> los)
        {
            currentPort = ipp;
            protocol = "None";
            ObservableCollection<string> ocls = new ObservableCollection<string>();

            String[] s = null;
            if (currentPort != null)
            {
                if (currentPort.Outputs != null)
                    s = currentPort.Outputs.Split(',');
            }
            if (s != null)
            {
                if (s.Length > 0)
                {
                    foreach (string ss in s)
                    {
                        if (ss != "-")
                            ocls.Add(ss);
                    }
                }
            }
            // SelectedOutputList must be set before RefreshAvOutputList, which checks it to keep
            // selected outputs out of the available list.
            SelectedOutputList = ocls;
            listOfOutputs = los;
            RefreshAvOutputList();

            HelpId = "wes_select_outputs.html";
            ApplyButtonVisibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Rebuilds the whole collection and replaces AvOutputList, which raises the change notice.
        /// On a LAN port, an output with UseWithLAN false is never offered. An output whose PortNo
        /// is "None" is offered unless it is already selected. An output whose PortNo names a port,
        /// such as this one, is offered only if it was removed in this session.
        /// </summary>
        private void RefreshAvOutputList()
        {
            ObservableCollection<string> ocls = new ObservableCollection<string>();
            foreach (OutputProxy op in listOfOutputs)
            {
                if (currentPort.IsLAN == false || op.UseWithLAN == true)
                {
                    if (op.PortNo == "None")
                    {
                        if (!SelectedOutputList.Contains(op.Output))
                            ocls.Add(op.Output);
                    }
                    else
                    {
                        // Matching against removedOutputs by name is what brings back outputs that
                        // still carry this port's PortNo until AcceptChanges resets it.
                        foreach (string ss in removedOutputs)
                        {
                            if (ss == op.Output)
                            {
                                ocls.Add(ss);
                                break;
                            }
                        }
                    }
                }
            }
            AvOutputList = ocls;
        }

        public void addToPort_Click(object sender, RoutedEventArgs e)
        {
            if (outputToAdd != null)
            {
                // Depth is not added here. It reaches the selection only if its configure form is
                // accepted and reports it back through GetPort in OpenConfigureForm.
                if (outputToAdd == "Depth")
                {
                    OpenConfigureForm("Depth");

                }
                else
                {
                    // No extra configuration
                    if (!selectedOutputList.Contains(outputToAdd))
                        selectedOutputList.Add(outputToAdd);

                    // Re-adding an output that was removed in this session drops it from
                    // removedOutputs, so AcceptChanges does not reset its PortNo.
                    if (removedOutputs.Contains(outputToAdd))
                        removedOutputs.Remove(outputToAdd);

                    // Removing the name from the bound available list also takes it off the
                    // screen. The add handler itself leaves the LAN filter and protocol untouched.
                    AvOutputList.Remove(outputToAdd);
                }
            }
        }

        public void removeFromPort_Click(object sender, RoutedEventArgs e)
        {
            if (outputToRemove != null)
            {
                // The output is offered again at once, without RefreshAvOutputList, so the LAN
                // filter is not applied to it.
                AvOutputList.Add(outputToRemove);
                if (!removedOutputs.Contains(outputToRemove))
                    removedOutputs.Add(outputToRemove);

                selectedOutputList.Remove(outputToRemove);
                // When the last output is gone, protocol returns to "None" and AvOutputList is
                // rebuilt from scratch. That rebuild also re-applies the LAN filter to the name
                // just added back.
                if (selectedOutputList.Count == 0)
                {
                    protocol = "None";
                    RefreshAvOutputList();
                }
            }
        }

        /// <summary>
        /// The sender must be a ListBox. With a valid selection, the first newly added item becomes
        /// the output to add; an empty selection clears it and disables the Add button.
        /// </summary>
        public void AvOutputList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;

            if (lb.SelectedIndex >= 0)
            {
                outputToAdd = (string)(e.AddedItems[0]);
                ButtonAddEnabled = true;
            }
            else
            {
                ButtonAddEnabled = false;
                outputToAdd = null;
            }
        }

        public void SelectedOutputs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;

            if (lb.SelectedIndex >= 0)
            {
                outputToRemove = (string)(e.AddedItems[0]);
                ButtonRemoveEnabled = true;
            }
            else
            {
                ButtonRemoveEnabled = false;
                outputToRemove = null;
            }
        }

        /// <summary>
        /// The configure button acts on the output selected in the selected-outputs list, the same
        /// field the remove button uses.
        /// </summary>
        public void configure_Click(object sender, RoutedEventArgs e)
        {
            if (outputToRemove != null)
            {
                OpenConfigureForm(outputToRemove);
            }
        }

        /// <summary>
        /// Uses the first proxy whose Output matches. It does nothing further if AssemblyName or
        /// AssemblyType is empty. Otherwise it loads the assembly from the application root,
        /// creates the named type and shows it. The lists change only if the created form is a
        /// FormBase2 whose ViewModel implements IIOForm and Show returned true.
        /// </summary>
        private void OpenConfigureForm(string output)
        {
            foreach (OutputProxy mp in listOfOutputs)
            {
                if (mp.Output == output)
                {
                    if (mp.AssemblyName != null)
                    {
                        if (mp.AssemblyType != null)
                        {
                            if (mp.AssemblyName.Length < 1 || mp.AssemblyType.Length < 1)
                                return;

                            Assembly assembly = Assembly.LoadFrom(ApplicationProperties.ApplicationRootPath + "\\" + mp.AssemblyName);
                            IForm2 sif = assembly.CreateInstance(mp.AssemblyType) as IForm2;
                            IIOForm form = null;
                            // Only the view model of a FormBase2 is checked for IIOForm. A form of
                            // another type can still be shown, but it never updates the lists.
                            if (sif is FormBase2 && ((FormBase2)sif).ViewModel is IIOForm)
                            {
                                form = ((FormBase2)sif).ViewModel as IIOForm;
                            }

                            if (sif != null)
                            {
                                // The created form shares this form's service provider and
                                // storage, and gets no parameters.
                                sif.Initialize(ServiceProvider, Storage, (Object[])null);
                                bool? b = sif.Show(true);
                                // This is true only when Show returned true; false or null skips
                                // the update.
                                if (b.GetValueOrDefault() && b != null)
                                {
                                    if (form != null)
                                    {
                                        // GetPort returns names separated by ';'. The loop stops
                                        // before the last piece, so "Depth;Speed;" adds Depth and
                                        // Speed and ignores the empty tail. Each name is added
                                        // once and taken out of the available list.
                                        string[] s = form.GetPort(currentPort.TranslatedName).Split(';');
                                        for (int i = 0; i < s.Length - 1; i++)
                                        {
                                            if (!selectedOutputList.Contains(s[i]))
                                                SelectedOutputList.Add(s[i]);
                                            AvOutputList.Remove(s[i]);
                                        }
                                    }
                                }
                            }
                            // Returns after the first matching proxy that has both assembly names,
                            // whether or not a form was created.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Heading text for the form. The localized "OutputsOn" string replaces the built-in prefix
        /// when a language manager is found, and the port's TranslatedName is appended directly.
        /// Any separator must therefore be part of the prefix, as in "Outputs on " followed by the
        /// name.
        /// </summary>
        public string CurrentPort
        {
            get
            {
                string s = "Outputs on ";
                ILanguageManager iLanguageManager = ServiceLocator.LocateService<ILanguageManager>(ServiceProvider);
                if (iLanguageManager != null)
                {
                    s = iLanguageManager.GetString("IO", "OutputsOn");
                }
                if (currentPort != null)
                    s += currentPort.TranslatedName;
                return s;
            }
        }

        /// <summary>
        /// The setter replaces the collection and raises the notice. Add and Remove calls on the
        /// current collection rely on ObservableCollection's own change events instead.
        /// </summary>
        public ObservableCollection<string> AvOutputList
        {
            get
            {
                return listOfSelectableOutputs;
            }
            set
            {
                listOfSelectableOutputs = value;
                Notify("AvOutputList");
            }
        }

        public ObservableCollection<string> SelectedOutputList
        {
            get
            {
                return selectedOutputList;
            }
            set
            {
                selectedOutputList = value;
                Notify("SelectedOutputList");
            }
        }

        public bool ButtonAddEnabled
        {
            get
            {
                return buttonAddEnabled;
            }
            set
            {
                buttonAddEnabled = value;
                Notify("ButtonAddEnabled");
            }
        }

        public bool ButtonRemoveEnabled
        {
            get
            {
                return buttonRemoveEnabled;
            }
            set
            {
                buttonRemoveEnabled = value;
                Notify("ButtonRemoveEnabled");
            }
        }

        /// <summary>
        /// Removed outputs are reset first, and selected ones are assigned afterwards. An output
        /// re-added after removal has already left removedOutputs in addToPort_Click, so it is not
        /// reset here. Each name updates only the first proxy with that Output.
        /// </summary>
        protected override bool AcceptChanges()
        {
            foreach (string rs in removedOutputs)
            {
                foreach (OutputProxy op in listOfOutputs)
                {
                    if (op.Output == rs)
                    {
                        op.PortNo = "None";
                        break;
                    }
                }
            }

            String s = null;
            // Outputs, the PortNo of each listed output and Protocol are written inside the loop,
            // so an empty list leaves Protocol unchanged; Outputs is then set to "-" below. With
            // "A" and "B" selected, Outputs becomes "A,B".
            foreach (String ss in SelectedOutputList)
            {
                if (s != null)
                    s += ",";

                s += ss;
                foreach (OutputProxy op in listOfOutputs)
                {
                    if (op.Output == ss)
                    {
                        op.PortNo = currentPort.PortName;
                        break;
                    }
                }
                // The port's Outputs is written on each pass with the string built so far, so it
                // ends as the full joined list.
                currentPort.Outputs = s;
                if (protocol != "None")
                {
                    currentPort.Protocol = protocol;
                }
            }
            if (s == null)
                currentPort.Outputs = "-";

            return base.AcceptChanges();
        }

        private bool buttonAddEnabled;
        private bool buttonRemoveEnabled;
        private IPortProxy currentPort;
        private List<OutputProxy> listOfOutputs;

        private ObservableCollection<String> listOfSelectableOutputs;
        private ObservableCollection<string> selectedOutputList;
        private string outputToAdd;
        private string outputToRemove;
        private string protocol;
        /// <summary>
        /// Names taken off this port during the session. RefreshAvOutputList offers them even
        /// though their PortNo still names this port, and AcceptChanges sets their PortNo to
        /// "None".
        /// </summary>
        private List<String> removedOutputs = new List<string>();
    }
}
