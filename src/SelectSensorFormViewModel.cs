/*
 * Backs a form that chooses which sensors feed a port, keeping all selected sensors on one
 * protocol. The constructor reads the port's comma-separated Sensors string into
 * SelectedSensorList and takes the protocol from the first listed sensor it finds among the
 * SensorProxy entries. RefreshAvSensorList then offers only sensors with a matching protocol that
 * are free or were removed this session. The add and remove handlers move names between the lists,
 * fix the protocol on the first add, clear it when the list empties, and record removals.
 * AcceptChanges writes PortNo on the proxies and Protocol and Sensors on the port.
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
    /// AcceptChanges reads currentPort without a null check, so a port must be supplied before
    /// changes are accepted.
    /// </summary>
    public class SelectSensorFormViewModel : FormBaseViewModel
    {
        public SelectSensorFormViewModel(IPortProxy ipp, List<SensorProxy> los)
        {
            currentPort = ipp;
            protocol = "None";
            ObservableCollection<string> ocls = new ObservableCollection<string>();

            String[] s = null;
            if (currentPort != null)
            {
                if (currentPort.Sensors != null)
                    s = currentPort.Sensors.Split(',');
            }
            if (s != null)
            {
                if (s.Length > 0)
                {
                    foreach (string ss in s)
                    {
                        if (ss != "-")
                        {
                            ocls.Add(ss);
                            // The protocol comes from the first listed name that has a proxy. For
                            // "A,B" where A has no proxy and B's protocol is P, protocol becomes
                            // P.
                            if (protocol == "None")
                            {
                                foreach (SensorProxy sp in los)
                                {
                                    if (ss == sp.Sensor)
                                    {
                                        protocol = sp.Protocol;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // RefreshAvSensorList reads both SelectedSensorList and listOfSensors, so both are
            // assigned before it runs.
            SelectedSensorList = ocls;
            listOfSensors = los;
            RefreshAvSensorList();

            HelpId = "wes_select_inputs.html";
            ApplyButtonVisibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// With protocol "None", every protocol passes. Once it is P, a sensor with protocol Q is
        /// not offered at all. A passing sensor with PortNo "None" is offered unless it is
        /// selected; one bound to a port is offered only if it is in removedSensors.
        /// </summary>
        private void RefreshAvSensorList()
        {
            ObservableCollection<string> ocls = new ObservableCollection<string>();
            foreach (SensorProxy sp in listOfSensors)
            {
                if (protocol == "None" || protocol == sp.Protocol)
                    if (sp.PortNo == "None")
                    {
                        if (!SelectedSensorList.Contains(sp.Sensor))
                            ocls.Add(sp.Sensor);
                    }
                    else
                    {
                        foreach (string ss in removedSensors)
                        {
                            if (ss == sp.Sensor)
                            {
                                ocls.Add(ss);
                                break;
                            }
                        }
                    }
            }
            AvSensorList = ocls;
        }

        public void addToPort_Click(object sender, RoutedEventArgs e)
        {
            if (sensorToAdd != null)
            {
                if (!selectedSensorList.Contains(sensorToAdd))
                    selectedSensorList.Add(sensorToAdd);

                if (removedSensors.Contains(sensorToAdd))
                    removedSensors.Remove(sensorToAdd);

                // The name is copied before the bound list changes, so the protocol lookup still
                // has it even if the list box selection, and with it sensorToAdd, is cleared.
                string s = sensorToAdd;
                AvSensorList.Remove(sensorToAdd);

                // The first sensor added fixes the protocol, and the refresh narrows the available
                // list to it. For example, adding a P sensor hides all Q sensors.
                if (protocol == "None")
                {
                    foreach (SensorProxy sp in listOfSensors)
                    {
                        if (s == sp.Sensor)
                        {
                            protocol = sp.Protocol;
                            break;
                        }
                    }
                    RefreshAvSensorList();
                }

            }
        }

        /// <summary>
        /// The removed name goes straight back to the available list. While sensors remain, it
        /// shares their protocol and so fits the filter. When the list empties, protocol resets to
        /// "None" and the refresh offers every protocol again.
        /// </summary>
        public void removeFromPort_Click(object sender, RoutedEventArgs e)
        {
            if (sensorToRemove != null)
            {
                AvSensorList.Add(sensorToRemove);
                if (!removedSensors.Contains(sensorToRemove))
                    removedSensors.Add(sensorToRemove);

                selectedSensorList.Remove(sensorToRemove);
                if (selectedSensorList.Count == 0)
                {
                    protocol = "None";
                    RefreshAvSensorList();
                }
            }
        }

        /// <summary>
        /// The sender must be a ListBox. The first newly added item becomes the sensor to add; an
        /// empty selection clears it and disables Add.
        /// </summary>
        public void AvSensorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;

            if (lb.SelectedIndex >= 0)
            {
                sensorToAdd = (string)(e.AddedItems[0]);
                ButtonAddEnabled = true;
            }
            else
            {
                ButtonAddEnabled = false;
                sensorToAdd = null;
            }
        }

        public void SelectedSensors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;

            if (lb.SelectedIndex >= 0)
            {
                sensorToRemove = (string)(e.AddedItems[0]);
                ButtonRemoveEnabled = true;
            }
            else
            {
                ButtonRemoveEnabled = false;
                sensorToRemove = null;
            }
        }

        /// <summary>
        /// Works on the sensor selected in the selected-sensors list. It loads the first matching
        /// proxy's assembly from the application root and shows the created form. Unlike the output
        /// form, the dialog result does not change either list. Empty assembly names end the search
        /// with no action.
        /// </summary>
        public void configure_Click(object sender, RoutedEventArgs e)
        {
            if (sensorToRemove != null)
            {
                foreach (SensorProxy mp in listOfSensors)
                {
                    if (mp.Sensor == sensorToRemove)
                    {
                        if (mp.AssemblyName != null)
                        {
                            if (mp.AssemblyType != null)
                            {
                                if (mp.AssemblyName.Length < 1 || mp.AssemblyType.Length < 1)
                                    return;

                                Assembly assembly = Assembly.LoadFrom(ApplicationProperties.ApplicationRootPath + "\\" + mp.AssemblyName);
                                IForm2 sif = assembly.CreateInstance(mp.AssemblyType) as IForm2;
                                if (sif != null)
                                {
                                    sif.Initialize(ServiceProvider, Storage, (Object[])null);
                                    sif.Show(true);
                                }
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The localized "InputsOn" text replaces the built-in prefix when a language manager is
        /// found. The port's TranslatedName is appended with no added separator.
        /// </summary>
        public string CurrentSensor
        {
            get
            {
                string s = "Inputs on ";
                ILanguageManager iLanguageManager = ServiceLocator.LocateService<ILanguageManager>(ServiceProvider);
                if (iLanguageManager != null)
                {
                    s = iLanguageManager.GetString("IO", "InputsOn");
                }
                if (currentPort != null)
                    s += currentPort.TranslatedName;
                return s;
            }
        }

        public ObservableCollection<string> AvSensorList
        {
            get
            {
                return listOfSelectableSensors;
            }
            set
            {
                listOfSelectableSensors = value;
                Notify("AvSensorList");
            }
        }

        public ObservableCollection<string> SelectedSensorList
        {
            get
            {
                return selectedSensorList;
            }
            set
            {
                selectedSensorList = value;
                Notify("SelectedSensorList");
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
        /// Removed sensors get PortNo "None" first; the selected loop then sets PortNo to this
        /// port's name, so its assignment is the one that stands. Protocol is written only when a
        /// sensor has fixed it.
        /// </summary>
        protected override bool AcceptChanges()
        {
            foreach (string rs in removedSensors)
            {
                foreach (SensorProxy sp in listOfSensors)
                {
                    if (sp.Sensor == rs)
                    {
                        sp.PortNo = "None";
                        break;
                    }
                }
            }
            // Protocol is written even if the list ends up empty. Sensors is written inside the
            // loop, and an empty list sets it to "-".
            if (protocol != "None")
            {
                currentPort.Protocol = protocol;
            }

            String s = null;
            foreach (String ss in SelectedSensorList)
            {
                if (s != null)
                    s += ",";

                s += ss;
                foreach (SensorProxy sp in listOfSensors)
                {
                    if (sp.Sensor == ss)
                    {
                        sp.PortNo = currentPort.PortName;
                        break;
                    }
                }
                // Sensors is written on each pass with the partial string, ending as the
                // comma-joined list, for example "A,B".
                currentPort.Sensors = s;
            }
            if (s == null)
                currentPort.Sensors = "-";

            return base.AcceptChanges();
        }

        private bool buttonAddEnabled;
        private bool buttonRemoveEnabled;
        private IPortProxy currentPort;
        private  List<SensorProxy> listOfSensors;

        private ObservableCollection<string> listOfSelectableSensors;
        private ObservableCollection<string> selectedSensorList;
        private string sensorToAdd;
        private string sensorToRemove;
        private string protocol;
        /// <summary>
        /// Sensors taken off this port in the session. They stay offered despite their PortNo, and
        /// AcceptChanges resets them.
        /// </summary>
        private List<String> removedSensors = new List<string>();
    }
}
