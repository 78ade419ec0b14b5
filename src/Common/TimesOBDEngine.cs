using System;
using System.Windows;

using VALNEBEX.Forms;
using VALNEBEX.Data;
using System.ComponentModel;

namespace VALNEBEX.Common
{
	/// <summary>
	/// Класс автоматической проверки скорости работы адаптера
	/// </summary>
	public class TimesOBDEngine : OBDEngine
	{
		BackgroundWorker setTimesWorker;
		SetTimesWindow setTimesWindow;
		string status;
		ComTimesList tList;
		
		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="mainWindow">Ссылка на главное окно</param>
		/// <param name="setTimesWindow">Ссылка окно настройки скорости интерфейса</param>
		public TimesOBDEngine(MainWindow mainWindow, SetTimesWindow setTimesWindow)
			: base(mainWindow)
		{
			this.setTimesWindow = setTimesWindow;
			
			this.setTimesWorker = new BackgroundWorker();
			this.setTimesWorker.WorkerSupportsCancellation = true;
			this.setTimesWorker.WorkerReportsProgress = true;
			this.setTimesWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.setTimesWorkerDoWork);
			this.setTimesWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.setTimesWorkerRunWorkerCompleted);
			this.setTimesWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.setTimesWorkerProgressChanged);

			this.tList = new ComTimesList();
		}

		void setTimesWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			foreach (string port in this.portNames)
			{
				// Stop ends the search before the next port.
				if (this.setTimesWorker.CancellationPending)
				{
					break;
				}
				// Each port starts from default timings, so waits raised on a previous port are
				// not carried over.
				this.tList.SetDefaultTime(0);

				// Открытие порта
				bool res = false;
				if (Settings.currentSettings.interfaceKind == "WIFI")
				{
					res = this.comPort.OpenPortWiFi(Settings.currentSettings.wifiHost, Settings.currentSettings.wifiPort);
				}
				else
				{
					res = this.comPort.OpenPort(port, 38400);
				}
				if (res == false)
				{
					// Without auto-connect a port that fails to open is skipped; with it the
					// search stops at the first port.
					if (Settings.currentSettings.autoConnect != true)
					{
						continue;
					}
					break;
				}

				// Соединение с интерфейсом
				if (this.ConnectToInterface() == true)
				{
					// Подключились по скорости порта 38400
					break;
				}
				this.comPort.Close();

				// Открытие порта 
				res = Settings.currentSettings.interfaceKind == "WIFI"
					? this.comPort.OpenPortWiFi(Settings.currentSettings.wifiHost, Settings.currentSettings.wifiPort)
					: this.comPort.OpenPort(port, 115200);
				if (res == false)
				{
					if (Settings.currentSettings.autoConnect != true)
					{
						continue;
					}
					break;
				}

				// Соединение с интерфейсом
				if (this.ConnectToInterface() == true)
				{
					// Подключились по скорости порта 115200
					break;
				}

				if (Settings.currentSettings.autoConnect == true) {
					// Не перебираются порты com1 на WinXP
					break;
				}
			}

			// Если интерфейс не найден
			if (this.comPort.IsOpen() == false)
			{
				this.status = DictHelper.GetString("interface_not_found");
				// Nothing was tuned, so the saved timings are reloaded instead.
				Settings.comTimesList.DeserializeFromXml();
				return;
			}

			// Сделать настройку адаптера
			// Соединение с автомобилем
			int[] protNoList = new int[]{ 6, 7, 8, 9, 5, 4, 1, 2, 3 };
			bool carOk = false;
			// Protocols are tried in the order of protNoList, and the first one that answers is
			// kept. Stop ends the search before the next protocol, and nothing is saved.
			for (int i = 0; i < protNoList.Length && !this.setTimesWorker.CancellationPending; i++)
			{
				if (this.ConnectToVehicle(protNoList[i]) == true)
				{
					carOk = true;
					break;
				}
				// Timings are reset before the next protocol is tried.
				this.tList.SetDefaultTime(20);
			}

			// Закрытие порта
			this.comPort.Close();

			// Если автомобиль не найден
			if (carOk == false)
			{
				this.status = DictHelper.GetString("vehicle_not_found");
				return;
			}
			
			// Сохранение таймингов
			Settings.comTimesList = this.tList;
			Settings.comTimesList.SerializeToXml();
			this.status = DictHelper.GetString("com_times_setting_done");
		}

		/// <summary>
		/// Соединение с автомобилем
		/// </summary>
		/// <param name="protNo">Номер протокола</param>
		/// <returns>true в случае успеха</returns>
		bool ConnectToVehicle(int protNo)
		{
			string data;
			
			// Сделать протокол текущим
			data = comPort.SendCommand(String.Format("ATSP {0}", protNo), this.tList.ATWaitForResult);

			// для протоколов ISO делается отдельная инициализация
			if (protNo == 3) {
				System.Threading.Thread.Sleep(2500);
			}

			if (protNo == 5) {
				System.Threading.Thread.Sleep(2000);
				comPort.SendCommand("ATFI", this.tList.ATWaitForResult);
			}

			// Найдем время для первого PID-а для ECU
			this.protocolNo = protNo;
			data = this.execSupportedPIDs("00", this.tList.GetTimesByProtocolId(this.protocolNo).PARWaitForResult);
			if (data == null)
			{
				// Повторим еще раз
				System.Threading.Thread.Sleep(3000);
				data = this.execSupportedPIDs("00", this.tList.GetTimesByProtocolId(this.protocolNo).PARWaitForResult);
			}
			// Raises the wait for this protocol step by step, trying each wait twice with a 3 s
			// pause, until the car answers, IncTimesByProtocolId reports no further step or Stop
			// is called.
			while (data == null && !this.setTimesWorker.CancellationPending)
			{
				if (this.tList.IncTimesByProtocolId(protNo) == false)
				{
					break;
				}
				data = this.execSupportedPIDs("00", this.tList.GetTimesByProtocolId(this.protocolNo).PARWaitForResult);
				if (data == null)
				{
					// Повторим еще раз
					System.Threading.Thread.Sleep(3000);
					data = this.execSupportedPIDs("00", this.tList.GetTimesByProtocolId(this.protocolNo).PARWaitForResult);
				}
			}
			if (data != null)
			{
				// Все прошло нормально
				return true;
			}
			return false;	// Автомобиль не найден
		}

		/// <summary>
		/// Соединения с интерфейсом
		/// </summary>
		/// <returns>true в случае успеха</returns>
		bool ConnectToInterface()
		{
			string data;
			// Инициализация интерфейса ELM327
			data = this.initInterface(this.tList.ATWaitForResult);
			// The AT wait is raised until the adapter answers, IncATWaitForResult reports no
			// further step or Stop is called.
			while (data == null && !this.setTimesWorker.CancellationPending)
			{
				if (this.tList.IncATWaitForResult() == false)
				{
					break;
				}
				data = this.initInterface(this.tList.ATWaitForResult);
			}
			if (data == null)
			{
				// Закрытие порта
				this.comPort.Close();
				return false;
			}
			// При инициализации интерфейса отключаем эхо штатными средствами
			this.comPort.SendCommand("ATE0", this.tList.ATWaitForResult);
			this.comPort.SendCommand("ATL0", this.tList.ATWaitForResult);		// линефиды
			// Spaces and headers stay on, as startEngine sets them: ConnectToVehicle reads the replies
			// through processParamCmd, which splits them on spaces by header position.
			this.comPort.SendCommand("ATS1", this.tList.ATWaitForResult);
			this.comPort.SendCommand("ATH1", this.tList.ATWaitForResult);
			return true;
		}
		
		void setTimesWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}

        void setTimesWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// When Start is called from the UI thread, BackgroundWorker raises this on that
			// thread, so the status set in DoWork can be handed to the window directly. After Stop
			// the window is already closed and no status is shown.
			if (this.setTimesWorker.CancellationPending == false)
			{
				this.setTimesWindow.OperationCompleted(this.status);
			}
		}

		public void Start()
		{
			// A second Start while the search is running is ignored.
			if (this.setTimesWorker.IsBusy != true)
			{
				// Each run tunes a new list, so the one an earlier run handed to Settings stays as
				// saved.
				this.tList = new ComTimesList();
				this.setTimesWorker.RunWorkerAsync();
			}
		}

		public new void Stop()
		{
			if (this.setTimesWorker.WorkerSupportsCancellation == true)
			{
				this.setTimesWorker.CancelAsync();
			}
		}
	}
}
