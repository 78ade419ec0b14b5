/*
 * Drives an OBD-II adapter reached over a serial port or WiFi. A BackgroundWorker first finds the
 * adapter and the vehicle protocol, then loops reading live parameters, trouble codes or fuel
 * consumption, depending on the main window's display mode. The worker thread talks to the port
 * and passes results through ReportProgress with a numeric code: -1 to 4 carry status text, 5 one
 * parameter, 6 the fuel gauge, 7 a trouble-code list and 8 cleared codes. workerProgressChanged
 * applies these codes to the bound collections and gauges. Connect starts the worker, Stop cancels
 * it, and workerRunWorkerCompleted starts it again when a failure dialog asked to try again.
 * Replies are parsed by protocol number: up to 5 as header bytes plus a checksum, 6 and 8 with an
 * 11-bit CAN header, and 7 and 9 with a 29-bit one.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using VALNEBEX.Data;
using VALNEBEX.Forms;
using System.Windows;
using System.Collections.ObjectModel;

namespace VALNEBEX.Common
{
    /// <summary>
    /// The windows bind to the notifying properties at the end of the class. The MainWindow
    /// constructor creates the port, worker and parameter list; the protocol-number constructor
    /// sets nothing else.
    /// </summary>
    public class OBDEngine : NotifyPropertyChanged
    {
        /// <summary>
        /// Set once the mark-selection window has been offered during the current connection.
        /// Progress code -1 clears it, so the window can be offered again on the next connection.
        /// </summary>
        public bool markSet { get; set; }
        /// <summary>
        /// Shared by all scan methods on the worker thread; startEngine opens it and workerDoWork
        /// closes it when the loop ends or fails.
        /// </summary>
        protected ComPort comPort;
        /// <summary>
        /// Protocol number set by startEngine, 0 while detection has not picked one. It selects the
        /// reply parser in processParamCmd and execDTCCodesCmd and the timing set from
        /// Settings.comTimesList.
        /// </summary>
        protected int protocolNo = 1;
        /// <summary>
        /// Runs workerDoWork; its progress and completion events are handled on the thread that
        /// started it.
        /// </summary>
        private BackgroundWorker worker;
        public MainWindow main { get; set; }
        /// <summary>
        /// Set when the user picks Try in a failure dialog; workerRunWorkerCompleted then calls
        /// Connect, which clears it again.
        /// </summary>
        private bool reConnect;
        public bool readDTC { get; set; }
        /// <summary>
        /// Time of the last trouble-code read; scanDTCCodes reads again only when 5 seconds have
        /// passed since it.
        /// </summary>
        public DateTime readTimeDTC { get; set; }
        public bool deleteDTC { get; set; }
        /// <summary>
        /// Created by execSupportedPIDs when the PID 00 mask reports PID 01 as supported.
        /// scanDTCCodes sends it before each code read and drops the reply.
        /// </summary>
        private OBDParameter par0101;
        /// <summary>
        /// Deserialized parameter catalogue. Its order matters because loadParameters picks the
        /// gauge parameters by index.
        /// </summary>
        public List<OBDParameter> parameters;
        /// <summary>
        /// References into parameters, found by Mode and PID and used by the fuel-consumption
        /// calculation. Each stays null if the catalogue has no matching entry.
        /// </summary>
        OBDParameter p010B_MAP, p010C_RPM, p010F_IAT, p0110_MAF, p010D_VSS, pCP01_IFC, pCP02_AFC;
        /// <summary>
        /// Holds the latest consumption readings, at most 500, and sumCP01 holds their running sum.
        /// Each new reading therefore costs one add and at most one subtract, not a full re-sum.
        /// </summary>
        Queue cp01ReadQueue;
        double sumCP01;

        #region Binding Objects
        /// <summary>
        /// Backing fields of the binding properties; set them through the properties so that bound
        /// controls get notified.
        /// </summary>
        string _connStatus, _connAllStatus;
        ObservableCollection<string> _portNames;
        bool _connected;
        bool _connecting;
        string _portName;
        ObservableCollection<OBDParameter> _supportedParameters;
        ObservableCollection<DTCCode> _dtcCodes03, _dtcCodes07, _dtcCodes0A;
        #endregion


        /// <summary>
        /// Sets only the protocol number; the port, worker, port list and parameter list stay unset
        /// here.
        /// </summary>
        public OBDEngine(int protocolNo)
        {
            this.protocolNo = protocolNo;
        }

        /// <summary>
        /// Order matters here. portNames must exist before loadPortNames fills it, and main must be
        /// set before loadParameters assigns gauge parameters on it.
        /// </summary>
        public OBDEngine(MainWindow main)
        {
            this.main = main;

            // The status history starts from whatever the status bar shows at construction.
            connStatus = main.Status.Text;
            connAllStatus = connStatus;

            portNames = new ObservableCollection<string>();
            loadPortNames();

            comPort = new ComPort();
            connected = false;
            connecting = false;
            markSet = false;
            deleteDTC = false;

            reConnect = false;
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(workerDoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerRunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(workerProgressChanged);

            // Besides returning the list, this fills the named MAP/RPM/IAT/MAF/VSS and CP
            // references and, for this engine, the dashboard gauges.
            parameters = loadParameters();

            cp01ReadQueue = new Queue();
        }
        
        /// <summary>
        /// In WiFi mode the list holds only the placeholder WiFi, because startEngine then uses the
        /// configured host and port and ignores the name. Otherwise the remembered port from
        /// settings comes first, followed by every other port the system reports, so startEngine
        /// tries the remembered one first. The remembered name is listed even if the system no
        /// longer reports it, and it is not listed twice.
        /// </summary>
        public void loadPortNames()
        {
            portNames.Clear();
            if (Settings.currentSettings.interfaceKind == "WIFI")
            {
                portNames.Add("WiFi");
            }
            else
            {
                portNames.Add(main.getSettings().comName);
                foreach (string s in SerialPort.GetPortNames())
                {
                    if (s != main.getSettings().comName)
                    {
                        portNames.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the parameter list from an XML resource embedded in the VALNEBEX.resources
        /// assembly; if reading or deserializing throws, an empty list is used instead. Entries of
        /// mode CP are marked unsupported here. CP PIDs 01 and 02 become the instantaneous and
        /// average consumption slots that scanFuelConsumption fills itself.
        /// </summary>
        private List<OBDParameter> loadParameters()
        {
            Assembly a = Assembly.Load("VALNEBEX.resources");
            Stream s = a.GetManifestResourceStream("VALNEBEX.resources.Data.OBDParameters.xml");

            StreamReader sr = null;
            XmlSerializer xs = null;
            try
            {
                sr = new StreamReader(s);
                xs = new XmlSerializer(typeof(List<OBDParameter>));
                // This assigns the field directly as well; the constructor then assigns the
                // returned list to it again.
                parameters = (List<OBDParameter>)xs.Deserialize(sr);
            }
            catch
            {
                parameters = new List<OBDParameter>();
            }
            finally
            {
                if (sr != null)
                    sr.Dispose();
            }

            // Entries are matched on Mode and PID joined as text; for example, Mode 01 with PID 0C
            // gives 010C, the RPM entry.
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].Mode == "CP")
                {
                    parameters[i].IsSupported = false;
                    if (parameters[i].PID == "01")
                        pCP01_IFC = parameters[i];
                    else if(parameters[i].PID == "02")
                        pCP02_AFC = parameters[i];
                }
                if (parameters[i].Mode + parameters[i].PID == "010B")
                    p010B_MAP = parameters[i];
                if (parameters[i].Mode + parameters[i].PID == "010C")
                    p010C_RPM = parameters[i];
                if (parameters[i].Mode + parameters[i].PID == "010F")
                    p010F_IAT = parameters[i];
                if (parameters[i].Mode + parameters[i].PID == "0110")
                    p0110_MAF = parameters[i];
                if (parameters[i].Mode + parameters[i].PID == "010D")
                    p010D_VSS = parameters[i];
            }

            // Five fixed catalogue positions go on the dashboard. The indexes depend on the order
            // in the XML resource, and in DigitalDashboard mode scanParameters reads only entries
            // flagged here.
            parameters[8].IsOnGauge = true;
            parameters[7].IsOnGauge = true;
            parameters[1].IsOnGauge = true;
            parameters[12].IsOnGauge = true;
            parameters[10].IsOnGauge = true;
            // A timing engine keeps its own list but leaves the gauges on the program's engine.
            if (!(this is TimesOBDEngine))
            {
                main.ag1.parameter = parameters[8];
                main.ag2.parameter = parameters[7];
                main.ag3.parameter = parameters[1];
                main.ag4.parameter = parameters[12];
                main.ag5.parameter = parameters[10];
                main.fuelGauge.parameter = pCP01_IFC;
            }

            return parameters;
        }
        
        /// <summary>
        /// Runs on the worker thread. It connects through startEngine, asks for a key if none is
        /// accepted, then loops over the scans until cancellation is requested. UI work here goes
        /// through Dispatcher.Invoke; everything else reaches the UI through ReportProgress.
        /// </summary>
        private void workerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                connecting = true;
                if(!startEngine(e))
                {
                    // Marking the run cancelled lets RunWorkerCompleted run without a result.
                    // Clearing connecting makes notConnected true again.
                    e.Cancel = true;
                    connecting = false;
                    return;
                }
                connecting = false;

                // Dispatcher.Invoke is synchronous, so the loop below starts only after the user
                // has closed the key dialog.
                if (!main.KeyAccepted)
                {
                    main.Dispatcher.Invoke(new Action(() => {
                        // Picks the dialog owner. The main window is used if active; otherwise the
                        // start window if active; otherwise the settings window when one exists. A
                        // window that has a parent is replaced by that parent.
                        Window win = main;
                        if (!main.IsActive)
                        {
                            if (!main.startWindow.IsActive)
                            {
                                if (main.settingsWindow != null)
                                    win = main.settingsWindow;
                            }
                            else win = main.startWindow;
                        }
                        if (win.Parent != null)
                            win = (Window)win.Parent;

                        KeyWindow kw = new KeyWindow(win, "CLOSE");
                        kw.ShowDialog();
                        // Only a saved key is stored and written to the settings file. Otherwise
                        // KeyAccepted stays false, and the do-while loop below ends after one idle
                        // pass.
                        if (kw.save)
                        {
                            main.getSettings().code = kw.code;
                            Settings.serializeToXML(main.getSettings());
                            main.KeyAccepted = true;
                        }
                    }));
                }

                // Each pass runs all three scans. scanDTCCodes and scanFuelConsumption return at
                // once unless the display mode matches, while scanParameters filters parameter by
                // parameter. The 10 ms sleep keeps an idle pass from spinning.
                do
                {
                    if (main.KeyAccepted)
                    {
                        scanParameters(e);
                        scanDTCCodes(e);
                        scanFuelConsumption(e);
                    }
                    System.Threading.Thread.Sleep(10);
                }
                while (!worker.CancellationPending && main.KeyAccepted);
                // Reached on cancellation or when no key is accepted. The port is closed and
                // status code 1 reports the disconnect.
                e.Cancel = true;
                comPort.Close();
                connected = false;
                worker.ReportProgress(1, DictHelper.GetString("not_connected"));
            }
            catch(Exception ex)
            {
                // A failed run frees the port and the Connect buttons, as a cancelled one does.
                comPort.Close();
                // connecting must be cleared too, since startEngine may have thrown while it was
                // still true.
                connecting = false;
                connected = false;
                e.Cancel = true;
                Settings.logApp.WriteLine(string.Format("ERROR {0:yyyy-MM-dd HH:mm:ss} [OBDEngine.doWork]\r\n{1}\r\n{2}", DateTime.Now, ex.Message, ex.StackTrace));
            }
        }
        
        /// <summary>
        /// Applies the worker's progress codes to bound collections and window controls.
        /// BackgroundWorker raises this event through the synchronization context captured when
        /// RunWorkerAsync was called, so a start from the WPF thread makes it run on the UI thread.
        /// </summary>
        private void workerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Every code, including the parameter and trouble-code updates, goes to the start
            // window first.
            main.startWindow.applyConnStatus(e.ProgressPercentage);
            // startEngine sends -1 at the start of each connection attempt, so results and the
            // mark choice from the previous connection are dropped here.
            if(e.ProgressPercentage == -1)
            {
                //starting
                supportedParameters.Clear();
                dtcCodes03.Clear();
                dtcCodes07.Clear();
                dtcCodes0A.Clear();

                setDTCListState();

                main.getSettings().currentMark = main.getSettings().car.Mark;
                main.Mark.Text = main.getSettings().currentMark;
                markSet = false;
            }
            // Codes -1 to 4 carry a text. Each one is shown in the status bar and appended as its
            // own line to connAllStatus.
            if (e.ProgressPercentage >= -1 && e.ProgressPercentage <= 4)
            {
                connStatus = e.UserState.ToString();
                connAllStatus = connAllStatus + connStatus + "\n";
                main.Status.Text = connStatus;
            }
            else if (e.ProgressPercentage == 5)
            {
                //update parameter
                OBDParameter parameter = (OBDParameter)e.UserState;
                // Keeps supportedParameters in step with IsSupported. A parameter appears after
                // its first reported read once supported, leaves if it is no longer supported, and
                // is never added twice.
                if(supportedParameters.Contains(parameter))
                {
                    if (!parameter.IsSupported)
                    {
                        supportedParameters.Remove(parameter);
                    }
                }
                else
                {
                    if (parameter.IsSupported)
                    {
                        supportedParameters.Add(parameter);
                    }
                }
                // Gauges refresh only in dashboard mode, and only the gauge bound to this exact
                // parameter instance.
                if (main.displayMode == "DigitalDashboard")
                {
                    // notify the gauges
                    if (parameter == main.ag1.parameter)
                        main.ag1.UpdateValue();
                    if (parameter == main.ag2.parameter)
                        main.ag2.UpdateValue();
                    if (parameter == main.ag3.parameter)
                        main.ag3.UpdateValue();
                    if (parameter == main.ag4.parameter)
                        main.ag4.UpdateValue();
                    if (parameter == main.ag5.parameter)
                        main.ag5.UpdateValue();
                }

            }
            else if(e.ProgressPercentage == 6)
            {
                // Code 6 follows each scanParameters pass that read at least one value, and each
                // fuel-consumption pass.
                main.fuelGauge.UpdateValue();
            }
            else if (e.ProgressPercentage == 7)
            {
                //update DTC
                List<DTCCode> codeList = (List<DTCCode>)e.UserState;

                ObservableCollection<DTCCode> listModeCodes;
                string mode = codeList[0].mode;
                // Mode 03 is the default target; modes 07 and 0A select their own lists.
                listModeCodes = dtcCodes03;
                if (mode == "07")
                    listModeCodes = dtcCodes07;
                else if (mode == "0A")
                    listModeCodes = dtcCodes0A;

                //remove from list (dtcCodes03) which has been fixed
                for (int i = 0;i < listModeCodes.Count;i++)
                {
                    // Removes listed codes that are no longer reported for this mode. i is stepped
                    // back after RemoveAt so that the element moved into slot i is still checked.
                    bool found = false;
                    for(int j = 0;j < codeList.Count;j++)
                    {
                        if(listModeCodes[i].code == codeList[j].code)
                        {
                            found = true;
                            break; 
                        }
                    }                   
                    if(!found)
                    {
                        listModeCodes.RemoveAt(i);
                        i--;
                    }
                }
                //add new failture or update
                //coodeList[0] = mode = "03" or "07" or "0A"
                for (int i = 1;i < codeList.Count;i++)
                {
                    // Codes already listed keep their existing object and are not replaced by the
                    // new one.
                    bool found = false;
                    foreach (DTCCode c in listModeCodes)
                    {
                        if (codeList[i].code == c.code)
                        {
                            found = true;
                            break;
                        }
                    }
                    // A pending (mode 07) code that already shows in the stored (mode 03) list is
                    // not added to the pending list as well.
                    if (mode == "07" && !found)
                    {
                        //Pending DTC
                        foreach (DTCCode c in dtcCodes03)
                        {
                            if (codeList[i].code == c.code)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        listModeCodes.Add(codeList[i]);
                    }
                }
                //show discrepancy if not set
                if (!markSet && main.IsVisible && main.getSettings().selectMark)
                {
                    // The mark window is offered at most once per connection. It needs a visible
                    // main window, the selectMark setting, and at least one code in this list
                    // whose category is not Generic.
                    foreach (DTCCode c in listModeCodes)
                    {
                        if(c.category != "Generic")
                        { 
                            markSet = true;
                            main.showSelectMarkWindow(main);
                            break;
                        }
                    }
                }
                foreach (DTCCode c in listModeCodes)
                {
                    // Each code is refreshed with the current mark, which the mark window may just
                    // have changed.
                    c.Refresh(main.getSettings().currentMark);
                    c.DetailsVisibility = c.DetailsVisibility;
                }

                // Updates the empty-list labels after the merge.
                setDTCListState();
            }
            else if (e.ProgressPercentage == 8)
            {
                //clear DTC
                dtcCodes03.Clear();
                dtcCodes07.Clear();
                dtcCodes0A.Clear();

                // Code 8 follows a mode 04 clear in scanDTCCodes; the lists are empty now, so all
                // three labels are shown directly.
                main.labNoDTC03.Visibility = Visibility.Visible;
                main.labNoDTC07.Visibility = Visibility.Visible;
                main.labNoDTC0A.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows each no-codes label only when its list is empty. Hidden keeps the label's layout
        /// space.
        /// </summary>
        private void setDTCListState()
        {
            if (dtcCodes03.Count == 0)
                main.labNoDTC03.Visibility = Visibility.Visible;
            else
                main.labNoDTC03.Visibility = Visibility.Hidden;
            if (dtcCodes07.Count == 0)
                main.labNoDTC07.Visibility = Visibility.Visible;
            else
                main.labNoDTC07.Visibility = Visibility.Hidden;
            if (dtcCodes0A.Count == 0)
                main.labNoDTC0A.Visibility = Visibility.Visible;
            else
                main.labNoDTC0A.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs after every end of DoWork, whether cancelled, failed or finished. The worker no
        /// longer counts as busy here, so Connect can start it again when a dialog asked for a
        /// retry.
        /// </summary>
        private void workerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            connected = false;
            connStatus = DictHelper.GetString("not_connected");
            connAllStatus = connAllStatus + connStatus + "\n";
            main.Status.Text = connStatus;

            if (reConnect)
            {
                Connect();
            }
        }

        /// <summary>
        /// Finds the adapter, then the vehicle protocol, and reports each step with codes -1 to 4.
        /// On either failure it closes the port, shows a dialog whose Try button sets reConnect,
        /// and returns false. On success it sets connected and portName and returns true.
        /// </summary>
        private bool startEngine(DoWorkEventArgs e)
        {
            string result = null;

            connStatus = string.Empty;
            connAllStatus = connStatus;
            protocolNo = 0;
            //with Interface
            worker.ReportProgress(-1, DictHelper.GetString("initialize") + " ...");

            // Names are tried in list order. If a port does not open or does not answer,
            // autoConnect stops the search at once; without it, the next name is tried. The first
            // port that answers ATZ ends the loop with result set.
            foreach (string portName in portNames)
            {
                worker.ReportProgress(0, string.Format("{0} {1} ...", DictHelper.GetString("openning_port"), portName));
                bool portOpened = false;
                if(Settings.currentSettings.interfaceKind == "WIFI")
                {
                    // Over WiFi the name from the list is ignored and the configured host and port
                    // are used.
                    portOpened = comPort.OpenPortWiFi(Settings.currentSettings.wifiHost, Settings.currentSettings.wifiPort);
                }
                else
                {
                    portOpened = comPort.OpenPort(portName, 38400);
                }
                if(!portOpened)
                {
                    if(Settings.currentSettings.autoConnect)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                worker.ReportProgress(0, string.Format("{0} {1} ...", DictHelper.GetString("connecting_to_interface_on_port"), portName));
                // 38400 baud is tried first. If ATZ gives no answer, the port is reopened at
                // 115200 (over WiFi, the link to the host is reopened) and tried again.
                result = initInterface(Settings.comTimesList.ATWaitForResult);
                // A null result means ATZ got no reply after every attempt in initInterface.
                if (result == null)
                {
                    comPort.Close();
                    portOpened = Settings.currentSettings.interfaceKind == "WIFI"
                        ? comPort.OpenPortWiFi(Settings.currentSettings.wifiHost, Settings.currentSettings.wifiPort)
                        : comPort.OpenPort(portName, 115200);
                    if(!portOpened)
                    {
                        if(Settings.currentSettings.autoConnect)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    worker.ReportProgress(0, string.Format("{0} {1} ...", DictHelper.GetString("connecting_to_interface_on_port"), portName));
                    result = initInterface(Settings.comTimesList.ATWaitForResult);
                    if (result == null)
                    {
                        comPort.Close();
                        if(Settings.currentSettings.autoConnect)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                // The STSN reply is shown beside the ATZ reply, with the ATZ echo removed from the
                // latter.
                string fwVersion = comPort.SendCommand("STSN", Settings.comTimesList.ATWaitForResult);
                worker.ReportProgress(0, string.Format("{0} {1} {2} {3} {4}", DictHelper.GetString("connected_with_the_interface"), result.Replace("ATZ", "").Trim(), fwVersion, DictHelper.GetString("on_port"), portName));
                //ele1settings
                comPort.SendCommand("ATE1", Settings.comTimesList.ATWaitForResult);
                comPort.SendCommand("ATL1", Settings.comTimesList.ATWaitForResult);
                comPort.SendCommand("ATS1", Settings.comTimesList.ATWaitForResult);
                comPort.SendCommand("ATH1", Settings.comTimesList.ATWaitForResult);
                break;
            }
            // Still null here when no port opened and answered.
            if (result == null)
            {
                // Interface not found
                if (comPort.IsOpen())
                    comPort.Close();
                worker.ReportProgress(1, DictHelper.GetString("interface_not_found"));
                main.Dispatcher.Invoke(new Action(() => {
                    Window win = main;
                    if (!main.IsActive)
                    {
                        if (!main.startWindow.IsActive)
                        {
                            if (main.settingsWindow != null)
                                win = main.settingsWindow;
                        }
                        else win = main.startWindow;
                    }
                    if (win.Parent != null)
                        win = (Window)win.Parent;

                    MsgWindow mw = new MsgWindow(win);
                    mw.labTitle.Content = DictHelper.GetString("interface_not_found");                   
                    mw.labMsg.Text = DictHelper.GetString("interface_not_found_info");
                    mw.setButtons(true, false, true);

                    mw.ShowDialog();

                    if (mw.result == "Try")
                        reConnect = true;
                }));
                return false;
            }
            // Remembering the answering port makes loadPortNames list it first on the next
            // connect.
            main.getSettings().comName = comPort.portName;
            Settings.serializeToXML(main.getSettings());
            // Detection order is CAN protocols 6 to 9 first, then 5, 4, 1, 2 and 3. A protocol
            // fixed in the settings replaces the whole list.
            int[] protocols = { 6, 7, 8, 9, 5, 4, 1, 2, 3 };
            if(Settings.currentSettings.protocol.number != "0")
            {
                protocols = new int[] { Convert.ToInt32(Settings.currentSettings.protocol.number) };
                worker.ReportProgress(2, DictHelper.GetString("connecting_with_protocol") + " " + Settings.currentSettings.protocol.ToString() + " ...");
            }
            else
            {
                worker.ReportProgress(2, DictHelper.GetString("detecting_comunication_protocol") + " ...");
            }

            for (int i = 0; i < protocols.Length; i++)
            {
                result = comPort.SendCommand(string.Format("ATSP {0}", protocols[i]), Settings.comTimesList.ATWaitForResult);
                // Protocol 3 gets an extra 2.5 s pause after ATSP before the first query.
                if(protocols[i] == 3)
                {
                    //wait for search
                    System.Threading.Thread.Sleep(2500);
                }
                // Protocol 5 waits 2 s and then sends ATFI (fast initiation) before querying.
                if(protocols[i] == 5)
                {
                    //wait for initialization and set Baudrate
                    System.Threading.Thread.Sleep(2000);
                    comPort.SendCommand("ATFI", Settings.comTimesList.ATWaitForResult);
                }
                // protocolNo must be set before the query, because execParamCmd picks its reply
                // parser by it.
                protocolNo = protocols[i];
                // A protocol counts as found when mode 01 PID 00 returns a parsable supported-PID
                // mask. One retry follows after a 3 s pause.
                result = execSupportedPIDs("00", Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                if(result == null)
                {
                    //try ones more
                    System.Threading.Thread.Sleep(3000);
                    result = execSupportedPIDs("00", Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                }
                if (result != null)
                {
                    // These three masks mark support for PIDs 21 to 80; their failures do not undo
                    // the detected protocol.
                    execSupportedPIDs("20", Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                    execSupportedPIDs("40", Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                    execSupportedPIDs("60", Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                    break;
                }
            }
            if (result != null)
            {
                // The ATDP reply, the adapter's protocol description, is shown in the status text.
                string prot = comPort.SendCommand("ATDP", Settings.comTimesList.ATWaitForResult);
                worker.ReportProgress(3, string.Format("{0} {1}  [ {2} ]", DictHelper.GetString("connected_with_the_vehicle_on_port"), comPort.portName, prot));
            }
            else
            {
                // Vehicle not found
                comPort.Close();
                worker.ReportProgress(4, DictHelper.GetString("vehicle_not_found"));
                main.Dispatcher.Invoke(new Action(() => {
                    Window win = main;
                    if (!main.IsActive)
                    {
                        if (!main.startWindow.IsActive)
                        {
                            if (main.settingsWindow != null)
                                win = main.settingsWindow;
                        }
                        else win = main.startWindow;
                    }
                    if (win.Parent != null)
                        win = (Window)win.Parent;

                    MsgWindow mw = new MsgWindow(win);
                    mw.Width = 500;
                    mw.labTitle.Content = DictHelper.GetString("unable_to_connect_to_the_vehicle");
                    mw.labMsg.Text += DictHelper.GetString("make_sure_the_ignition_is_turned_on") + "\n";
                    mw.labMsg.Text += DictHelper.GetString("turn_off_the_ignition_for_10_seconds_then_turn_it_back_on") + "\n";
                    mw.labMsg.Text += DictHelper.GetString("make_sure_that_the_vehicle_is_obdii") + "\n";
                    mw.setButtons(true, false, true);

                    mw.ShowDialog();

                    if (mw.result == "Try")
                        reConnect = true;
                }));
                return false;
            }

            // portName is the bound copy of the connected port's name.
            connected = true;
            portName = comPort.portName;

            return true;
        }

        /// <summary>
        /// Sends ATZ up to four times, 500 ms apart, and returns the first non-null reply, or null
        /// if every attempt got none.
        /// </summary>
        protected string initInterface(int waitForResult)
        {
            System.Threading.Thread.Sleep(500);
            string result = comPort.SendCommand("ATZ", waitForResult);
            for (int i = 0; result == null && i < 3; i++)
            {
                System.Threading.Thread.Sleep(500);
                result = comPort.SendCommand("ATZ", waitForResult);
            }
            return result;
        }

        /// <summary>
        /// Reads each supported parameter that the display mode needs. DTCCodes and FuelConsumption
        /// modes read none; DigitalDashboard reads only gauge parameters; CurrentParameters reads
        /// only readable ones; any other mode reads every supported parameter. Each read is
        /// reported as code 5.
        /// </summary>
        private void scanParameters(DoWorkEventArgs e)
        {
            int cnt = 0;
            foreach (OBDParameter p in parameters)
            {
                if (p.IsSupported)
                {
                    if (main.displayMode != "DTCCodes" && main.displayMode != "FuelConsumption" && (main.displayMode != "DigitalDashboard" || p.IsOnGauge) && (p.IsReadable || main.displayMode != "CurrentParameters"))
                    {
                        // CyclesFromScan counts down passes between reads. With ScanCycle 3 a
                        // parameter is read on pass 1, goes 3, 2, 1, 0 over passes 2 to 4, and is
                        // read again on pass 5.
                        if (p.CyclesFromScan == 0)
                        {
                            List<string> result = execParamCmd(p, Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                            // GetValue receives null when the port gave no reply or exactly NO
                            // DATA.
                            p.GetValue(result);
                            worker.ReportProgress(5, p);
                            p.CyclesFromScan = p.ScanCycle;
                            cnt++;
                        }
                        else
                        {
                            p.CyclesFromScan--;
                        }
                    }
                }
            }
            if (cnt > 0)
            {
                worker.ReportProgress(6, null);
            }

        }

        /// <summary>
        /// Works only in DTCCodes mode. It handles a pending clear request first; otherwise it
        /// reads stored (03), pending (07) and, except on protocol 3, permanent (0A) codes at most
        /// every 5 seconds.
        /// </summary>
        private void scanDTCCodes(DoWorkEventArgs e)
        {
            if (main.displayMode != "DTCCodes") return;

            if(deleteDTC)
            {
                //clear DTC.
                comPort.SendCommand("04", Settings.comTimesList.GetTimesByProtocolId(protocolNo).DTCWaitForResult);
                deleteDTC = false;
                worker.ReportProgress(8, "");
                readDTC = true;
                // Backdated by 5 seconds. After the 5 s sleep below, the next pass is 10 s past
                // this time and reads the codes at once.
                readTimeDTC = DateTime.Now.AddSeconds(-5);
                System.Threading.Thread.Sleep(5000);
                return;
            }
            if (DateTime.Now - readTimeDTC < TimeSpan.FromSeconds(5)) return;
            // Sent before the code reads when PID 01 is supported; the reply is discarded.
            if (par0101 != null)
                execParamCmd(par0101, Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);

            List<string> result = execDTCCodesCmd("03");
            createDTCCode(result, "03");
            result = execDTCCodesCmd("07");
            createDTCCode(result, "07");
            if(protocolNo != 3)         //not supported
            {
                result = execDTCCodesCmd("0A");
                createDTCCode(result, "0A");
            }
            // Stamped after the reads, so the 5-second gap counts from the end of a read.
            readTimeDTC = DateTime.Now;
        }

        /// <summary>
        /// Works only in FuelConsumption mode and needs vehicle-speed support. Consumption comes
        /// from MAF when supported; otherwise it comes from a MAP, RPM and IAT estimate. Readings
        /// taken at speed 15 or above feed a running average of the last 500 into the CP 02 slot.
        /// </summary>
        private void scanFuelConsumption(DoWorkEventArgs e)
        {
            if (main.displayMode != "FuelConsumption") return;

            bool calculated = false;
            double vss = 0D;
            //calculate VSS
            if (p010D_VSS.IsSupported)
            {
                List<string> result = execParamCmd(p010D_VSS, Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                vss = p010D_VSS.GetValueD(result);
                double corr = 0D;
                try
                {
                    // A Correction that cannot be converted leaves the correction at 0.
                    corr = Convert.ToDouble(Settings.currentSettings.car.Correction);
                }
                catch (Exception) { }
                //calculate CP01 by MAF
                if (p0110_MAF.IsSupported)
                {
                    // The MAF reading is passed straight to calcCP01 together with speed and
                    // correction.
                    result = execParamCmd(p0110_MAF, Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                    double maf = p0110_MAF.GetValueD(result);
                    pCP01_IFC.calcCP01(maf, vss, corr);
                    calculated = true;
                }
                //calculate CP01 by MAP (and others)
                else if (p010B_MAP.IsSupported && p010C_RPM.IsSupported && p010F_IAT.IsSupported)
                {
                    result = execParamCmd(p010B_MAP, Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                    double map = p010B_MAP.GetValueD(result);
                    result = execParamCmd(p010C_RPM, Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                    double rpm = p010C_RPM.GetValueD(result);
                    result = execParamCmd(p010F_IAT, Settings.comTimesList.GetTimesByProtocolId(protocolNo).PARWaitForResult);
                    double iat = p010F_IAT.GetValueD(result);

                    //https://speeduino.com/wiki/index.php/MAP_Fuel_Flow_Rate_Calculation
                    //VE[%]*RPM * MAP[kPa] / (IAT[C] + 273) / 2[1.5 x 4 - stroke]  / 60[min / s]  *  0.7 * engine capacity[liters] * 28.97[gm / mol] /
                    //	8.314[Kg m ^ 2 / ( s ^ 2 K)] * 0.000001[cm ^ 3 / m ^ 3]  = fuel flow in gms/sec

                    double vol = 1.5D;
                    try
                    {
                        // An engine capacity that cannot be converted keeps the 1.5 default.
                        vol = Convert.ToDouble(Settings.currentSettings.car.EngineCapacity);
                    }
                    catch (Exception) { }

                    // The estimate passes to calcCP01 in the same slot as a MAF reading. Example:
                    // rpm 2000, MAP 50, IAT 27 and 1.5 litres give 2000*50/300/2/60 = 2.78, then
                    // *0.7*1.5*28.97/8.314, which is about 10.16.
                    double v = rpm * map / (iat + 273) / 2 / 60 * 0.7 * vol * 28.97 / 8.314;

                    pCP01_IFC.calcCP01(v, vss, corr);
                    calculated = true;
                }
            }
            // Only computed readings at speed 15 or above enter the average; slower ones update
            // the instantaneous value only.
            if(calculated && vss >= 15)
            {
                double v = Convert.ToDouble(pCP01_IFC.Value);
                cp01ReadQueue.Enqueue(v);
                sumCP01 += v;
                // At 501 entries the oldest is removed and subtracted, so the average always
                // covers the latest 500 readings.
                if(cp01ReadQueue.Count > 500)
                {
                    double rem = (double)cp01ReadQueue.Dequeue();
                    sumCP01 -= rem;
                }
                // Example: a sum of 300 over 50 readings is shown as 6.0.
                pCP02_AFC.Value = string.Format("{0:0.0}", sumCP01 / cp01ReadQueue.Count);
            }
            // Reported even when nothing was calculated, so the fuel gauge still refreshes.
            worker.ReportProgress(6, pCP01_IFC);

            // Paces fuel passes to about two per second.
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Builds a list whose first element is a mode-only placeholder followed by one decoded
        /// DTCCode per nonzero group of 4 hex digits, and reports it as code 7. It returns without
        /// reporting when the reply is empty, NO DATA, or does not start with 4 plus the mode's
        /// last digit: 43, 47 or 4A.
        /// </summary>
        public void createDTCCode(List<string> obdResult, string mode)
        {
            if (obdResult == null || obdResult.Count == 0) return;
            string targetResponse = "4" + mode.Substring(1);
            // was 0043, 0047 or 004A, should be 0xx3, 0xx7 or 0xxA
            if (obdResult[0].Contains("NO DATA") || !obdResult[0].StartsWith(targetResponse)) return;
            List<DTCCode> codes = new List<DTCCode>();
            DTCCode dc = new DTCCode();
            dc.mode = mode;
            codes.Add(dc);
            for (int i = 0; i < obdResult.Count; i++)
            {
                string line = obdResult[i].Replace(" ", "");
                // Remove XX43/47/4A, should be XX03/07/0A
                line = line.Trim().Substring(2);
                for (int j = 0; j < line.Length; j += 4)
                {
                    // A trailing group shorter than 4 characters is ignored.
                    if (line.Length < j + 4) break;
                    string cod = line.Substring(j, 4);
                    // Groups of 0000 are padding and do not produce a code.
                    if (cod.Length == 4 && cod != "0000")
                    {
                        DTCCode c = new DTCCode();
                        c.DecodeDTC(cod, mode, main.getSettings().currentMark);
                        codes.Add(c);
                    }
                }

            }

            worker.ReportProgress(7, codes);
        }

        /// <summary>
        /// Check for key code
        /// Start engine
        /// </summary>
        public void Connect()
        {
            // The key is checked again on every connect; workerDoWork shows the key dialog only
            // when this check fails.
            main.KeyAccepted = Settings.CheckKeyCode(main.getSettings().code);

            reConnect = false;
            // A running worker is left alone, so repeated clicks never start a second run. The
            // port list is refreshed before each new start.
            if (!worker.IsBusy)
            {
                loadPortNames();
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only requests cancellation. The loop in workerDoWork sees the request at the end of its
        /// current pass and then closes the port.
        /// </summary>
        public void Stop()
        {
            if (worker.WorkerSupportsCancellation == true)
            {
                worker.CancelAsync();
            }
        }

        /// <summary>
        /// Sends Mode and PID joined, for example 01 and 0D as 010D. It returns null on no reply or
        /// a reply of exactly NO DATA; otherwise it returns the parsed data lines.
        /// </summary>
        private List<string> execParamCmd(OBDParameter p, int PARWaitForResult)
        {
            string result = comPort.SendCommand(string.Format("{0}{1}", p.Mode, p.PID), PARWaitForResult);
            if (result == null || result == "NO DATA") return null;
            return processParamCmd(result);
        }

        /// <summary>
        /// Turns a raw adapter reply into at most one line of data bytes, with headers, length
        /// bytes and checksums stripped. It returns an empty list when no line matches the layout
        /// for protocolNo, and also for protocol numbers above 9.
        /// </summary>
        private List<string> processParamCmd(string result)
        {
            List<string> lResult = new List<string>();
            string[] lines = result.Trim().Split('\r');
            // For protocols up to 5, each line is three header bytes, the data and a checksum.
            if (protocolNo <= 5)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] lineParts = lines[i].Trim().Split(' ');
                    if (lineParts.Length > 6)
                    {
                        string lineResult = "";
                        // Example: 48 6B 10 41 0D 32 A5 has 7 fields; indexes 3 to 5 give 41 0D
                        // 32, dropping the header and the checksum A5.
                        for (int j = 3; j < lineParts.Length - 1; j++)
                        {
                            if (!string.IsNullOrEmpty(lineParts[j]))
                                lineResult += lineParts[j] + " ";
                        }
                        if (lineResult.Length <= 0)
                            break;
                        lResult.Add(lineResult.Trim());
                        // Only the first line with more than six fields is used.
                        break;
                    }
                }
            }
            else if (protocolNo <= 9)
            {
                // 11-bit CAN lines are the header 7E8 followed by a length byte, so data starts at
                // field 2. 29-bit lines have four header bytes plus the length byte, so data
                // starts at field 5.
                int length = 5;
                int start = 2;
                if (protocolNo == 7 || protocolNo == 9)
                {
                    length = 8;
                    start = 5;
                }
                string[] first = null;
                string[] target = null;
                string[] lineParts = null;
                for (int i = 0; i < lines.Length; i++)
                {
                    lineParts = lines[i].Trim().Split(' ');
                    if (lineParts.Length >= length)
                    {
                        if (target == null)
                            target = lineParts;
                        // The line from header 7E8 is preferred when several ECUs answer;
                        // otherwise the first long-enough line is used.
                        if (lineParts[0] == "7E8")
                        {
                            first = lineParts;
                        }
                    }
                }
                if (first == null)
                    first = target;

                if (first != null)
                {
                    string lineResult = "";
                    // Example: 7E8 06 41 00 BE 3E B8 11 gives 41 00 BE 3E B8 11.
                    for (int j = start; j < first.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(first[j]))
                            lineResult += first[j] + " ";
                    }
                    if (lineResult.Length > 0)
                        lResult.Add(lineResult.Trim());
                }
            }

            return lResult;
        }

        /// <summary>
        /// Sends a trouble-code mode (03, 07 or 0A) and returns the data bytes gathered per
        /// responding ECU. It returns an empty list on no reply.
        /// </summary>
        private List<string> execDTCCodesCmd(string cmd)
        {
            string result = comPort.SendCommand(cmd, Settings.comTimesList.GetTimesByProtocolId(protocolNo).DTCWaitForResult);
            List<string> lResult = new List<string>();
            if (result == null) return lResult;
            string[] lines = result.Trim().Split('\r');
            // Unlike processParamCmd, every line with more than six fields is kept here, each
            // stripped of header and checksum.
            if (protocolNo <= 5)
            {
                for (int j = 0; j < lines.Length; j++)
                {
                    string[] lineParts = lines[j].Trim().Split(' ');
                    if (lineParts.Length > 6)
                    {
                        string lineResult = "";
                        for (int i = 3; i < lineParts.Length - 1; i++)
                        {
                            if (!string.IsNullOrEmpty(lineParts[i]))
                                lineResult += lineParts[i] + " ";
                        }
                        if (lineResult.Length > 0)
                            lResult.Add(lineResult.Trim());
                    }
                }
            }
            else if (protocolNo == 6 || protocolNo == 8)
            {
                // ISO 15765-4 CAN
                string lastNr = "xXxX";
                // lastNr holds the header of the previous frame. When the header changes, the
                // bytes gathered so far are flushed as one entry, so each ECU yields one line.
                string lineResult = "";
                for (int j = 0; j < lines.Length; j++)
                {
                    string[] lineParts = lines[j].Trim().Split(' ');
                    if (lineParts.Length >= 6)
                    {
                        if (lastNr != lineParts[0] && lineResult.Length > 0)
                        {
                            lResult.Add(lineResult.Trim());
                            lineResult = "";
                        }
                        lastNr = lineParts[0];
                        // 10 marks the first frame of a multi-frame message. In 7E8 10 0E 43 06 01
                        // 33, fields from 3 on are kept except field 4, the code count, which
                        // gives 43 01 33.
                        if (lineParts[1] == "10")
                        {
                            // B09 XX X_Codes_following XX First_Part_Of_the_First_Code
                            for (int i = 3; i < lineParts.Length; i++)
                            {
                                if (i != 4)
                                    lineResult += lineParts[i] + " ";
                            }
                        }
                        else if (lineParts[1].StartsWith("2"))
                        {
                            //next
                            for (int i = 2; i < lineParts.Length; i++)
                            {
                                lineResult += lineParts[i] + " ";
                            }
                        }
                        else
                        {
                            // 7E8 09 nr_of_following_codes xx
                            for (int i = 2; i < lineParts.Length; i++)
                            {
                                if (i != 3)
                                    lineResult += lineParts[i] + " ";
                            }
                        }
                    }
                }
                // Flushes the last ECU's bytes.
                if (lineResult.Length > 0)
                {
                    lResult.Add(lineResult.Trim());
                }
            }
            else if (protocolNo == 7 || protocolNo == 9)
            {
                // ISO 15765-4 CAN
                string lastNr = "xXxX";
                string lineResult = "";
                for (int j = 0; j < lines.Length; j++)
                {
                    string[] lineParts = lines[j].Trim().Split(' ');
                    // Same framing as above, shifted by three fields for the four-byte header;
                    // field 3, the last header byte, tells the ECUs apart.
                    if (lineParts.Length >= 9)
                    {
                        if (lastNr != lineParts[3] && lineResult.Length > 0)
                        {
                            lResult.Add(lineResult.Trim());
                            lineResult = "";
                        }
                        lastNr = lineParts[3];
                        if (lineParts[4] == "10")
                        {
                            // B09 XX X_Codes_following XX First_Part_Of_the_First_Code
                            for (int i = 6; i < lineParts.Length; i++)
                            {
                                if (i != 7)
                                    lineResult += lineParts[i] + " ";
                            }
                        }
                        else if (lineParts[4].StartsWith("2"))
                        {
                            //next
                            for (int i = 5; i < lineParts.Length; i++)
                            {
                                lineResult += lineParts[i] + " ";
                            }
                        }
                        else
                        {
                            // 7E8 09 nr_of_following_codes xx
                            for (int i = 5; i < lineParts.Length; i++)
                            {
                                if (i != 6)
                                    lineResult += lineParts[i] + " ";
                            }
                        }
                    }
                }
                if (lineResult.Length > 0)
                {
                    lResult.Add(lineResult.Trim());
                }
            }
            return lResult;
        }

        /// <summary>
        /// Queries mode 01 with a range PID (00, 20, 40 or 60) and sets IsSupported on every
        /// catalogue entry whose bit is set in the 32-bit mask. It returns null when there is no
        /// parsable reply and OK otherwise; startEngine only tests the result for null.
        /// </summary>
        protected string execSupportedPIDs(string range, int PARWaitForResult)
        {
            OBDParameter p = new OBDParameter();
            p.Mode = "01";
            p.PID = range;
            List<string> result = execParamCmd(p, PARWaitForResult);

            if (result == null || result.Count == 0)
            {
                return null;
            }
            // Example: 41 00 BE 3E B8 11 becomes 4100BE3EB811. Skipping 4 characters leaves
            // BE3EB811, which becomes 32 binary digits, left-padded with zeros.
            string binRes = Convert.ToString(Convert.ToInt64(result[0].Replace(" ", "").Substring(4), 16), 2).PadLeft(32, '0');
            long first = Convert.ToInt64(range, 16);
            for (int i = 0; i < binRes.Length; i++)
            {
                if (binRes[i] != '0')
                {
                    // Bit i, counting from 0 at the left, stands for PID range+i+1; for range 20,
                    // i=0 is PID 21. The hex text is lowercase, so the catalogue comparison below
                    // upper-cases both sides.
                    string nr = Convert.ToString(i + 1 + first, 16).PadLeft(2, '0');
                    // Only the 00 range can yield PID 01, which becomes the request that
                    // scanDTCCodes sends before reading codes.
                    if (nr == "01")
                    {
                        p.PID = nr;
                        par0101 = new OBDParameter();
                        par0101.Mode = p.Mode;
                        par0101.PID = p.PID;
                    }
                    for (int j = 0; j < parameters.Count; j++)
                        if (parameters[j].Mode == "01" && parameters[j].PID.ToUpper() == nr.ToUpper())
                            parameters[j].IsSupported = true;
                }
            }

            return "OK";
        }

        #region Binding properties

        /// <summary>
        /// Latest status line; connAllStatus below keeps the accumulated history.
        /// </summary>
        public string connStatus    {
            get { return _connStatus; }
            set
            {
                _connStatus = value;
                OnPropertyChanged("connStatus");
            }
        }

        public string connAllStatus
        {
            get { return _connAllStatus; }
            set
            {
                _connAllStatus = value;
                OnPropertyChanged("connAllStatus");
            }
        }

        public ObservableCollection<string> portNames {
            get { return _portNames; }
            set
            {
                _portNames = value;
                OnPropertyChanged("portNames");
            }
        }

        /// <summary>
        /// Also notifies notConnected, which is derived from this flag.
        /// </summary>
        public bool connected {
            get { return _connected; }
            set
            {
                _connected = value;
                OnPropertyChanged("connected");
                OnPropertyChanged("notConnected");
            }
        }
        /// <summary>
        /// True only while neither connected nor connecting, so it turns false as soon as a
        /// connection attempt starts.
        /// </summary>
        public bool notConnected
        {
            get { return !_connected && !_connecting; }
            set
            {
                _connected = !value;
                OnPropertyChanged("notConnected");
                OnPropertyChanged("connected");
            }
        }

        /// <summary>
        /// Raises both connected and notConnected so that bound controls re-read notConnected,
        /// which depends on this flag.
        /// </summary>
        public bool connecting
        {
            get { return _connecting; }
            set
            {
                _connecting = value;
                OnPropertyChanged("connected");
                OnPropertyChanged("notConnected");
            }
        }

        public string portName {
            get { return _portName; }
            set
            {
                _portName = value;
                OnPropertyChanged("portName");
            }
        }

        /// <summary>
        /// This and the three code lists are created on first read; their setters do not notify
        /// bindings.
        /// </summary>
        public ObservableCollection<OBDParameter> supportedParameters {
            get { return _supportedParameters ?? (_supportedParameters = new ObservableCollection<OBDParameter>()); }
            set { _supportedParameters = value; }
        }

        public ObservableCollection<DTCCode> dtcCodes03
        {
            get { return _dtcCodes03 ?? (_dtcCodes03 = new ObservableCollection<DTCCode>()); }
            set { _dtcCodes03 = value; }
        }

        public ObservableCollection<DTCCode> dtcCodes07
        {
            get { return _dtcCodes07 ?? (_dtcCodes07 = new ObservableCollection<DTCCode>()); }
            set { _dtcCodes07 = value; }
        }

        public ObservableCollection<DTCCode> dtcCodes0A
        {
            get { return _dtcCodes0A ?? (_dtcCodes0A = new ObservableCollection<DTCCode>()); }
            set { _dtcCodes0A = value; }
        }
        #endregion

        /// <summary>
        /// Starts the running average afresh. The CP 02 text keeps its last value until the next
        /// counted reading.
        /// </summary>
        public void ResetFuelConsumption()
        {
            sumCP01 = 0;
            cp01ReadQueue.Clear();
        }
    }
}
