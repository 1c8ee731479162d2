/*
 * Drives a desktop demo of a time-clock library through two independent device objects. The
 * Connection tab collects serial or TCP/IP settings. Create Clock and Create Restaurant Clock turn
 * them into a Connection and wrap it in a Clock or a RestaurantClock, and the buttons on each tab
 * then work on the object that tab created. Record fetching, PC checking and reserve PC checking
 * run as loops on the UI thread, each driven by a bool flag that its button toggles and
 * FormClosing clears. The restaurant uploads send fixed sample data: valid cards, meals for each
 * weekday and one person's weekly reservations.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using TorleTor;
using RestaurantClock = TorleTor.RestaurantClock;

namespace BRIRARIAClockDemo
{
    public class MainForm : Form
    {
        /// <summary>
        /// Null until Create Clock succeeds. Each new creation replaces it, and every Clock tab
        /// handler reads it at click time.
        /// </summary>
        private Clock _clock;
        /// <summary>
        /// Set only by Create Restaurant Clock and kept separate from _clock, so the Clock and
        /// Restaurant tabs can use different devices or settings.
        /// </summary>
        private RestaurantClock _restaurantClock;
        /// <summary>
        /// True while StartGetRecords is looping. The button click flips it, and the loop's end and
        /// FormClosing clear it.
        /// </summary>
        private bool _continueGetRecords;
        /// <summary>
        /// Same role for the StartPCChecking loop.
        /// </summary>
        private bool _continuePcChecking;
        /// <summary>
        /// Same role for the StartReservePCChecking loop, toggled by btnUsePcChecking.
        /// </summary>
        private bool _continueReservePcChecking;

        /// <summary>
        /// Builds the controls only. The port, parity and protocol choices are filled once the form
        /// loads.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Load runs before the form is first shown, so the defaults are in place before any
            // create button can be clicked.
            PrepareSerialPorts();
        }

        /// <summary>
        /// Sets the serial and protocol defaults that the create handlers read: COM1, 9600 baud,
        /// the first parity name and RS-232.
        /// </summary>
        private void PrepareSerialPorts()
        {
            serialPortsCombobox.Items.Clear();
            // Item i-1 holds "COM"+i, so SelectedIndex + 1 when a connection is created gives the
            // COM port number (index 0 -> COM1).
            for (int i = 1; i < 256; i++)
                serialPortsCombobox.Items.Add("COM" + i);
            serialPortsCombobox.SelectedIndex = 0;
            // Index 3 selects "9600" in the baud list set in InitializeComponent.
            baudRateCombobox.SelectedIndex = 3;
            // The parity names are added in the order of the Parity enum, whose values run from 0
            // upward with no gaps, so the selected index can be cast straight back to Parity.
            parityCombobox.Items.AddRange(Enum.GetNames(typeof(Parity)));
            // Enum.GetNames returns names in value order, so index 0 is None (value 0). The guard
            // would leave no selection if the list were empty.
            parityCombobox.SelectedIndex = parityCombobox.Items.Count > 0 ? 0 : -1;
            // Index 0 is "RS-232". The index is cast to ProtocolType, so the combobox order must
            // follow that enum.
            protocolTypeCombobox.SelectedIndex = 0;
        }

        /// <summary>
        /// Every setting is read from the Connection tab at click time and passed as values, so
        /// editing the controls later has no effect on a clock that already exists.
        /// </summary>
        private void btnCreateClock_Click(object sender, EventArgs e)
        {
            Connection connection;
            // The port number is SelectedIndex + 1, so index 2 gives port 3 (COM3). The baud rate
            // is the selected item's text parsed as an integer; for example "19200" at index 4
            // becomes 19200.
            if (SerialRadioButton.Checked)
            {
                // Argument order differs between the two factories: serial takes read/write
                // timeouts before the wait-before-read value, TCP/IP takes the wait first.
                // Convert.ToInt32 throws FormatException on non-numeric text in the timeout boxes.
                connection = ConnectionFactory.CreateSerialConnection(
                                                serialPortsCombobox.SelectedIndex + 1,
                                                Convert.ToInt32(
                                                    baudRateCombobox.Items[baudRateCombobox.SelectedIndex].ToString()),
                                                (Parity)parityCombobox.SelectedIndex,
                                                Convert.ToInt32(readTimeoutTextBox.Text),
                                                Convert.ToInt32(writeTimeoutTextBox.Text),
                                                Convert.ToInt32(waitBeforReadTextBox.Text));
            }
            else
            {
                // The TCP/IP port is fixed at 1001 and the host is the IP box text as typed. The
                // three timing values are parsed the same way as for serial.
                connection = ConnectionFactory.CreateTCPIPConnection(
                                                IPAdressTextBox.Text,
                                                1001,
                                                Convert.ToInt32(waitBeforReadTextBox.Text),
                                                Convert.ToInt32(readTimeoutTextBox.Text),
                                                Convert.ToInt32(writeTimeoutTextBox.Text));
            }

            // The address comes from addressNUP, which is limited to 1..32 in InitializeComponent.
            // Creating a clock replaces any previous _clock.
            _clock = new Clock(
                            connection,
                            (ProtocolType)protocolTypeCombobox.SelectedIndex,
                            Convert.ToInt32(addressNUP.Value),
                            ProtocolType.Suprema);
            // Any exception from the conversions, the factory or the Clock constructor leaves the
            // handler before this message and keeps the previous _clock.
            MessageBox.Show("Clock created successfully");
        }

        /// <summary>
        /// Calls TestConnection first. Only on true does it make three more queries, for model,
        /// firmware version and date, and joins them one per line.
        /// </summary>
        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            if (_clock == null)
            {
                MessageBox.Show("Please create clock!");
                return;
            }

            if (_clock.TestConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Clock Model : " + _clock.GetModel());
                sb.AppendLine("Clock Firmware Version : " + _clock.GetFirmwareVersion());
                sb.AppendLine("Clock DateTime : " + _clock.GetDateTime());
                MessageBox.Show(sb.ToString());
            }
            else
            {
                MessageBox.Show("Test Connecton Error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Wired to both radio buttons, so it runs for the one being cleared and for the one being
        /// checked. Each run recomputes both panels from the current state, so the event order does
        /// not matter.
        /// </summary>
        private void SerialRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SerialPanel.Enabled = SerialRadioButton.Checked;
            TcpIpPanel.Enabled = TcpIpRadioButton.Checked;
        }

        /// <summary>
        /// The null guard returns before the toggle, so the flag never changes while no clock
        /// exists.
        /// </summary>
        private void btnStartStopGetRecords_Click(object sender, EventArgs e)
        {
            if (_clock == null)
            {
                MessageBox.Show("Please create clock!");
                return;
            }

            // The same button both starts and stops. A click while the loop is running only clears
            // the flag, and the running loop does the cleanup.
            _continueGetRecords = !_continueGetRecords;
            // StartGetRecords runs synchronously, so this handler does not return until the loop
            // ends. The stopping click is handled as a nested call through DoEvents.
            if (_continueGetRecords)
                StartGetRecords();
        }

        /// <summary>
        /// Runs on the UI thread. Application.DoEvents in the loop lets the same button's click
        /// handler run again and clear _continueGetRecords, which ends the loop after the current
        /// pass.
        /// </summary>
        private void StartGetRecords()
        {
            // The label names the action the next click will take, and it is restored after the
            // loop.
            btnStartStopGetRecords.Text = "Stop Get Records";

            // Each pass reads one record and then advances with NextRecord, so a record is shown
            // before it is moved past. If GetRecord throws, NextRecord is skipped and the same
            // record is tried again on the next pass.
            while (_continueGetRecords)
            {
                // An empty clock ends the loop with break, and the code after the loop still
                // resets the flag and the button text.
                if (_clock.IsEmpty())
                {
                    MessageBox.Show("Clock is Empty");
                    break;
                }

                try
                {
                    // A result of another type makes the cast throw InvalidCastException, which
                    // reaches the general branch of the catch below.
                    ClockRecord record = (ClockRecord)_clock.GetRecord();
                    // Records are appended, so the list keeps the output of earlier runs; only
                    // Preview Records clears it.
                    recordsListBox.Items.Add(record.ToString());
                    _clock.NextRecord();
                }
                catch (Exception ex)
                {
                    // For these two record exceptions the raw record bytes are read from
                    // ex.Data["RecordRawData"]. Any other exception is shown in full and polling
                    // continues.
                    if (ex is InvalidRecordException || ex is InvalidDataInRecordException)
                    {
                        // A missing RecordRawData key gives null, which string concatenation turns
                        // into empty text.
                        MessageBox.Show("Bad Record :" + Environment.NewLine + ex.Data["RecordRawData"]);
                    }
                    else MessageBox.Show(ex.ToString());
                }

                Application.DoEvents();
            }

            // The flag is cleared here as well, because a break leaves it true and the next click
            // would otherwise toggle it off instead of starting.
            _continueGetRecords = false;
            // Shown on every exit, including after the Clock is Empty message and after a user
            // stop.
            MessageBox.Show("Operation complete successfully");
            btnStartStopGetRecords.Text = "Start Get Records";
        }

        /// <summary>
        /// Toggles like the Get Records button: the first click starts the loop, and a click while
        /// it runs clears the flag so the loop ends after its current pass.
        /// </summary>
        private void btnStartPCChecking_Click(object sender, EventArgs e)
        {
            _continuePcChecking = !_continuePcChecking;
            // Returns only after StartPCChecking's loop ends. The stopping click runs nested
            // inside that loop through DoEvents.
            if (_continuePcChecking)
                StartPCChecking();
        }

        /// <summary>
        /// Polls the clock for card checks every 100 ms until _continuePcChecking is cleared by the
        /// button or by FormClosing. There is no _clock null check here or in the click handler.
        /// </summary>
        private void StartPCChecking()
        {
            btnStartPCChecking.Text = "Stop PC Checking";
            while (_continuePcChecking)
            {
                // Initialized because the assignment inside try may not run; null afterwards means
                // the poll threw.
                PCCheckRecord[] records = null;
                try
                {
                    // Exceptions from GetPCCheck are swallowed so that a failed poll counts as "no
                    // request" and the loop keeps polling.
                    records = _clock.GetPCCheck();
                }
                catch (Exception)
                {
                }

                // A failed poll (null) and an empty batch both skip straight to the sleep.
                if (records != null)
                {
                    if (records.Length > 0)
                    {
                        // Only the newest pending check is answered; earlier entries in the same
                        // batch get no reply.
                        PCCheckRecord record = records[records.Length - 1];
                        bool processOk = true;
                        // The reply is sent up to RetryCount times and stops at the first send the
                        // clock accepts. If RetryCount is zero nothing is sent and the error box
                        // is shown.
                        for (int i = 0; i < _clock.RetryCount; i++)
                        {
                            // The reply is built from the current Clock tab controls, the OK or
                            // Deny choice and the two message boxes. They are read again on each
                            // attempt, so edits made while polling apply to the next reply.
                            if (_clock.SetPCCheck(rbOK.Checked, txtboxMsg1.Text, txtboxMsg2.Text))
                            {
                                // The record is advanced only when the card was accepted. A denied
                                // card stays unadvanced.
                                if (rbOK.Checked)
                                {
                                    _clock.NextRecord();
                                }
                                // processOk is cleared on success, so it stays true only when
                                // every attempt returned false, and only then is the error shown.
                                processOk = false;
                                break;
                            }
                        }

                        if (processOk)
                        {
                            // The error box is modal, so polling pauses until it is dismissed.
                            MessageBox.Show("Error in SetPCCheck ", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }

                // The 100 ms sleep limits polling to about ten requests a second. DoEvents lets
                // the stop click and form closing be handled between polls.
                System.Threading.Thread.Sleep(100);
                Application.DoEvents();
            }

            _continuePcChecking = false;
            // Restores the start label once the loop has exited, whether it was stopped by the
            // button or by FormClosing.
            btnStartPCChecking.Text = "Start PC Checking";
        }

        /// <summary>
        /// Clearing all three flags lets any running polling loop leave its while on its next pass.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _continueGetRecords = false;
            _continuePcChecking = false;
            _continueReservePcChecking = false;
        }

        /// <summary>
        /// Shows the records between the read and write pointers without consuming them. It needs a
        /// created, non-empty clock, and the list is rebuilt on each click.
        /// </summary>
        private void btnPreviewRecords_Click(object sender, EventArgs e)
        {
            if (_clock == null)
            {
                MessageBox.Show("Please create clock!");
                return;
            }

            // Checked before the list is cleared, so an empty clock leaves the current list as it
            // was.
            if (_clock.IsEmpty())
            {
                MessageBox.Show("Clock is Empty");
                return;
            }

            // DoEvents repaints the cleared list before the model and pointer queries run.
            recordsListBox.Items.Clear();
            Application.DoEvents();
            // The model string picks which constant is used for the length when the pointers have
            // wrapped. Models whose name contains "ST-SH" use the larger one.
            string clockModel = _clock.GetModel();
            // IndexOf(string) compares with the current culture and is case-sensitive, so only the
            // exact text ST-SH, anywhere in the model name, matches.
            bool isArrowType = clockModel.IndexOf("ST-SH") >= 0;
            // Both pointers are read once, so these values fix the dump length even if new records
            // arrive while the dump runs.
            int readPointer = _clock.GetReadPointer();
            int writePointer = _clock.GetWritePointer();
            int lenToDump;
            // When the read pointer is below the write pointer, the length is simply their
            // difference. Otherwise it counts from the read pointer up to the model's constant and
            // then on to the write pointer. For example, with read 19000, write 200 and the 19500
            // constant, the length is 19500 - 19000 + 200 = 700.
            if (readPointer < writePointer)
                lenToDump = writePointer - readPointer;
            else
            {
                // Equal pointers also take this branch: with read and write both at 500 on a model
                // without ST-SH, the length is 19500 - 500 + 500 = 19500.
                if (isArrowType)
                    lenToDump = 253579 - readPointer + writePointer;
                else
                    lenToDump = 19500 - readPointer + writePointer;
            }

            // Left unassigned because Dump's out parameter fills it.
            List<string> outputLines;
            // Dump reads from readPointer without calling NextRecord, so previewing leaves the
            // clock's records in place for Get Records. outputLines is filled but not used here.
            List<ClockRecord> clockRecords = _clock.Dump(readPointer, lenToDump, out outputLines);
            // Each record's ToString is the text shown, the same format Get Records uses.
            foreach (var clockRecord in clockRecords)
            {
                recordsListBox.Items.Add(clockRecord.ToString());
            }

            // Shown once the list is filled, including when Dump returns no records.
            MessageBox.Show("OK");
        }

        /// <summary>
        /// Builds the connection exactly as btnCreateClock_Click does, but stores it in a separate
        /// RestaurantClock, so the two clocks are created and tested independently.
        /// </summary>
        private void btnCreateRestaurantClock_Click(object sender, EventArgs e)
        {
            Connection connection;
            if (SerialRadioButton.Checked)
            {
                connection = ConnectionFactory.CreateSerialConnection(
                                                serialPortsCombobox.SelectedIndex + 1,
                                                Convert.ToInt32(
                                                    baudRateCombobox.Items[baudRateCombobox.SelectedIndex].ToString()),
                                                (Parity)parityCombobox.SelectedIndex,
                                                Convert.ToInt32(readTimeoutTextBox.Text),
                                                Convert.ToInt32(writeTimeoutTextBox.Text),
                                                Convert.ToInt32(waitBeforReadTextBox.Text));
            }
            else
            {
                connection = ConnectionFactory.CreateTCPIPConnection(
                                                IPAdressTextBox.Text,
                                                1001,
                                                Convert.ToInt32(waitBeforReadTextBox.Text),
                                                Convert.ToInt32(readTimeoutTextBox.Text),
                                                Convert.ToInt32(writeTimeoutTextBox.Text));
            }

            // Replaces any earlier restaurant clock and leaves _clock as it was. It uses the same
            // protocol index, address and second protocol argument as the Clock tab's creation.
            _restaurantClock = new RestaurantClock(
                                                connection,
                                                (ProtocolType)protocolTypeCombobox.SelectedIndex,
                                                Convert.ToInt32(addressNUP.Value),
                                                ProtocolType.Suprema);
            // As with Create Clock, an exception from the conversions, the factory or the
            // constructor leaves the earlier _restaurantClock in place.
            MessageBox.Show("Restaurant Clock created successfully");
        }

        /// <summary>
        /// Same check and report as btnTestConnection_Click, but against _restaurantClock.
        /// </summary>
        private void btnRestaurantClockTestConnection_Click(object sender, EventArgs e)
        {
            if (_restaurantClock == null)
            {
                MessageBox.Show("Please create Restaurant Clock!");
                return;
            }

            if (_restaurantClock.TestConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Clock Model : " + _restaurantClock.GetModel());
                sb.AppendLine("Clock Firmware Version : " + _restaurantClock.GetFirmwareVersion());
                sb.AppendLine("Clock DateTime : " + _restaurantClock.GetDateTime());
                MessageBox.Show(sb.ToString());
            }
            else
            {
                MessageBox.Show("Test Connecton Error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSendValidList_Click(object sender, EventArgs e)
        {
            if (_restaurantClock == null)
            {
                MessageBox.Show("Please create Restaurant Clock!");
                return;
            }

            // Four sample cards. The last uses the constructor with only a card number.
            List<RestaurantValidList> validList = new List<RestaurantValidList>();
            // The five boolean flags are passed by position, and the RestaurantValidList
            // constructor sets what each one means.
            validList.Add(new RestaurantValidList("4451742", true, true, true, false, true));
            validList.Add(new RestaurantValidList("102030", false, false, false, false, false));
            validList.Add(new RestaurantValidList("123456", true, false, false, true, false));
            validList.Add(new RestaurantValidList("18955674"));
            // Only success is reported; a false return shows no message.
            if (_restaurantClock.SendValidCards(validList))
                MessageBox.Show("SendValidCards completed successfully");
        }

        /// <summary>
        /// Builds seven days of sample meals and sends them one day at a time, with a progress bar
        /// and a label naming the current day.
        /// </summary>
        private void btnSendDayMealsData_Click(object sender, EventArgs e)
        {
            if (_restaurantClock == null)
            {
                MessageBox.Show("Please create Restaurant Clock!");
                return;
            }

            // One entry per day of the week, Saturday first. Each is sent separately by
            // SendDayMealsData.
            List<RestaurantDayMealsData> dayMealsDataList = new List<RestaurantDayMealsData>(7);
            // All seven days carry the same sample restaurant name text; only the DayOfWeek
            // differs.
            dayMealsDataList.Add(new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Saturday));
            dayMealsDataList.Add(new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Sunday));
            dayMealsDataList.Add(new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Monday));
            dayMealsDataList.Add(new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Tuesday));
            dayMealsDataList.Add(new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Wednesday));
            dayMealsDataList.Add(new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Thursday));
            dayMealsDataList.Add(new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Friday));

            progressBar1.Step = 1;
            // The bar runs from 1 to the day count (7). It starts at 1 and steps once per day, so
            // the last step lands at the maximum, where ProgressBar clamps the value.
            progressBar1.Minimum = 1;
            progressBar1.Maximum = dayMealsDataList.Count;
            progressBar1.Value = 1;
            lblMsg.Text = string.Empty;
            // The bar and label are shown only for this upload, and the finally hides them again.
            progressBar1.Visible = true;
            lblMsg.Visible = true;
            Application.DoEvents();
            // The finally hides the bar and label even if a send or a meal assignment throws.
            try
            {
                foreach (var dayMealsData in dayMealsDataList)
                {
                    // The label is set and repainted before each day's send, so the user sees
                    // which day is in progress.
                    lblMsg.Text = "Sending " + dayMealsData.DayOfWeek;
                    Application.DoEvents();
                    // Meals are filled by index: slots 0-2 and 4 get sample times and foods, slot
                    // 3 is blanked with empty strings. Any slot past 4 keeps what the
                    // RestaurantDayMealsData constructor put there.
                    for (int i = 0; i < dayMealsData.MealsData.Length; i++)
                    {
                        // Runs for every slot, including those the switch leaves alone. The number
                        // is i + 1, so slot 0 is named with 1.
                        dayMealsData.MealsData[i].MealName = "وعده " + (i + 1);
                        switch (i)
                        {
                            // Times are passed as 24-hour text, such as 05:00 to 07:00 for this
                            // slot.
                            case 0:
                                dayMealsData.MealsData[i].StartTime = "05:00";
                                dayMealsData.MealsData[i].EndTime = "07:00";
                                dayMealsData.MealsData[i].Food1Name = "آش رشته";
                                dayMealsData.MealsData[i].Food2Name = "حلیم";
                                dayMealsData.MealsData[i].Food3Name = "نان وپنیر";
                                dayMealsData.MealsData[i].Dessert1Name = "چای";
                                dayMealsData.MealsData[i].Dessert2Name = "شیرگرم";
                                break;
                            case 1:
                                dayMealsData.MealsData[i].StartTime = "08:00";
                                dayMealsData.MealsData[i].EndTime = "09:30";
                                dayMealsData.MealsData[i].Food1Name = "نیمرو";
                                dayMealsData.MealsData[i].Food2Name = "سوسیس";
                                dayMealsData.MealsData[i].Food3Name = "نان و عسل";
                                dayMealsData.MealsData[i].Dessert1Name = "قهوه";
                                dayMealsData.MealsData[i].Dessert2Name = "نسکافه";
                                break;
                            case 2:
                                dayMealsData.MealsData[i].StartTime = "11:30";
                                dayMealsData.MealsData[i].EndTime = "13:30";
                                dayMealsData.MealsData[i].Food1Name = "چلوکباب";
                                dayMealsData.MealsData[i].Food2Name = "پیتزا";
                                dayMealsData.MealsData[i].Food3Name = "جوجه کباب";
                                dayMealsData.MealsData[i].Dessert1Name = "نوشابه";
                                dayMealsData.MealsData[i].Dessert2Name = "سالاد";
                                break;
                            case 3:
                                dayMealsData.MealsData[i].StartTime = string.Empty;
                                dayMealsData.MealsData[i].EndTime = string.Empty;
                                dayMealsData.MealsData[i].Food1Name = string.Empty;
                                dayMealsData.MealsData[i].Food2Name = string.Empty;
                                dayMealsData.MealsData[i].Food3Name = string.Empty;
                                dayMealsData.MealsData[i].Dessert1Name = string.Empty;
                                dayMealsData.MealsData[i].Dessert2Name = string.Empty;
                                break;
                            case 4:
                                dayMealsData.MealsData[i].StartTime = "22:00";
                                dayMealsData.MealsData[i].EndTime = "23:30";
                                dayMealsData.MealsData[i].Food1Name = "قرمه سبزی";
                                dayMealsData.MealsData[i].Food2Name = "خوراک برگ";
                                dayMealsData.MealsData[i].Food3Name = "فسنجان";
                                dayMealsData.MealsData[i].Dessert1Name = "دلستر";
                                dayMealsData.MealsData[i].Dessert2Name = "دوغ";
                                break;
                        }
                    }

                    // A failed day is reported but does not stop the loop; the remaining days are
                    // still sent.
                    if (!_restaurantClock.SendDayMealsData(dayMealsData))
                        MessageBox.Show("SendDayMealsData Error : " + dayMealsData.DayOfWeek);

                    // PerformStep adds Step (1) to Value. After the sixth day Value is already 7,
                    // so the seventh step leaves it at 7.
                    progressBar1.PerformStep();
                    Application.DoEvents();
                }

                // Shown after every day has been attempted, even if some SendDayMealsData calls
                // returned false.
                MessageBox.Show("SendDayMealsData completed successfully");
            }
            finally
            {
                progressBar1.Visible = false;
                lblMsg.Visible = false;
            }
        }

        /// <summary>
        /// Builds one person's week of reservations and sends it as a single-item list.
        /// </summary>
        private void btnSendWeekReserveList_Click(object sender, EventArgs e)
        {
            if (_restaurantClock == null)
            {
                MessageBox.Show("Please create Restaurant Clock!");
                return;
            }

            List<RestaurantPersonWeekReserveData> weekReserveDataList = new List<RestaurantPersonWeekReserveData>();
            // The card number is the one StartReservePCChecking accepts and also the first card in
            // the valid list. The remaining arguments are positional constructor settings.
            RestaurantPersonWeekReserveData personReserveData =
                new RestaurantPersonWeekReserveData("4451742", true, true, false, false, false, 2);
            // Every DayOfWeek value gets the same Meal1 and Meal2 settings through the indexer of
            // RestaurantPersonWeekReserveData.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                // Meal1 reserves food 1 with only the first dessert and no repeat limit. Meal2
                // reserves food 2 with both desserts and LimitCardRepeat on.
                personReserveData[day].Meal1.AllowReserve = true;
                personReserveData[day].Meal1.LimitCardRepeat = false;
                personReserveData[day].Meal1.ReservedFood = ReservedFood.Food1;
                personReserveData[day].Meal1.Dessert1Reserved = true;
                personReserveData[day].Meal1.Dessert2Reserved = false;

                personReserveData[day].Meal2.AllowReserve = true;
                personReserveData[day].Meal2.LimitCardRepeat = true;
                personReserveData[day].Meal2.ReservedFood = ReservedFood.Food2;
                personReserveData[day].Meal2.Dessert1Reserved = true;
                personReserveData[day].Meal2.Dessert2Reserved = true;
            }

            weekReserveDataList.Add(personReserveData);
            // The list holds one person, so the result covers just that card.
            if (!_restaurantClock.SendWeekReserveList(weekReserveDataList))
                MessageBox.Show("SendWeekReserveList Error : ");
            else
                MessageBox.Show("SendWeekReserveList completed successfully");
        }

        /// <summary>
        /// Returns before the toggle while no restaurant clock exists, so the flag can only flip
        /// once one has been created.
        /// </summary>
        private void btnUsePcChecking_Click(object sender, EventArgs e)
        {
            if (_restaurantClock == null)
            {
                MessageBox.Show("Please create Restaurant Clock!");
                return;
            }

            _continueReservePcChecking = !_continueReservePcChecking;
            // Like the other toggles, this call returns only after the reserve loop ends.
            if (_continueReservePcChecking)
                StartReservePCChecking();
        }

        /// <summary>
        /// Same polling pattern as StartPCChecking: 100 ms sleep, DoEvents, swallowed poll errors
        /// and only the newest check answered.
        /// </summary>
        private void StartReservePCChecking()
        {
            btnUsePcChecking.Text = "Stop Reserve PC Checking";
            while (_continueReservePcChecking)
            {
                PCCheckRecord[] records = null;
                try
                {
                    records = _restaurantClock.GetPCCheck();
                }
                catch (Exception)
                {
                }

                if (records != null)
                {
                    if (records.Length > 0)
                    {
                        // record.ID is compared as a number, while the same card appears as the
                        // text 4451742 in the valid and reserve lists.
                        PCCheckRecord record = records[records.Length - 1];
                        // Only this one card number is accepted with a sample reservation. Any
                        // other card gets a single deny reply with no retry and no NextRecord.
                        if (record.ID == 4451742)
                        {
                            bool processOk = true;
                            // The accept reply carries fixed sample user and meal texts and a
                            // ReserveData built from positional flags with ReservedFood.Food1.
                            for (int i = 0; i < _restaurantClock.RetryCount; i++)
                            {
                                // An accepted reservation reply is retried up to RetryCount times.
                                // The record is advanced only after the clock accepts the reply.
                                if (_restaurantClock.SetReservePcCheck(true,
                                                                        "کاربر نمونه",
                                                                        "ناهار",
                                                                        new ReserveData(false, ReservedFood.Food1, true, false)))
                                {
                                    _restaurantClock.NextRecord();
                                    processOk = false;
                                    break;
                                }
                            }

                            if (processOk)
                            {
                                // Modal, so reserve polling pauses until it is dismissed.
                                MessageBox.Show("Error in SetReservePcCheck ", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                            _restaurantClock.SetReservePcCheck(false, "خطا", "کارت غیر مجاز", null);
                    }
                }

                System.Threading.Thread.Sleep(100);
                Application.DoEvents();
            }

            // The flag is cleared again so the next click starts a new loop rather than toggling
            // an already stopped one.
            _continueReservePcChecking = false;
            // Restores the start label after the loop has ended.
            btnUsePcChecking.Text = "Start Reserve PC Checking";
        }

        /// <summary>
        /// Opens the device picker over this form. The using block disposes the dialog after its
        /// selection has been read.
        /// </summary>
        private void btnShowActiveNetworkModules_Click(object sender, EventArgs e)
        {
            // The dialog's selection is copied into the IP box only when it closes with OK. Cancel
            // leaves the box unchanged.
            using (FrmActiveNetworkModules frmActiveNetwork = new FrmActiveNetworkModules())
                if (frmActiveNetwork.ShowDialog() == DialogResult.OK)
                    IPAdressTextBox.Text = frmActiveNetwork.GetSelectedIPAddress();
        }

        /// <summary>
        /// Disposes the designer components container if it exists. _clock and _restaurantClock are
        /// not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Several values set here are relied on elsewhere: the baud list order, the RS-232/RS-485
        /// order, addressNUP's 1 to 32 range, the default timeout texts and the initial checked
        /// states of SerialRadioButton and rbOK. It also wires every event handler, so a handler
        /// not attached here never runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.ConnectionTabPage = new System.Windows.Forms.TabPage();
            this.readTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.writeTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.waitBeforReadTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.addressNUP = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.protocolTypeCombobox = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.TcpIpPanel = new System.Windows.Forms.Panel();
            this.btnShowActiveNetworkModules = new System.Windows.Forms.Button();
            this.IPAdressTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.TcpIpRadioButton = new System.Windows.Forms.RadioButton();
            this.SerialPanel = new System.Windows.Forms.Panel();
            this.parityCombobox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.baudRateCombobox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.serialPortsCombobox = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.SerialRadioButton = new System.Windows.Forms.RadioButton();
            this.ClockTabPage = new System.Windows.Forms.TabPage();
            this.btnPreviewRecords = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.txtboxMsg2 = new System.Windows.Forms.TextBox();
            this.rbDeny = new System.Windows.Forms.RadioButton();
            this.rbOK = new System.Windows.Forms.RadioButton();
            this.label13 = new System.Windows.Forms.Label();
            this.txtboxMsg1 = new System.Windows.Forms.TextBox();
            this.btnStartPCChecking = new System.Windows.Forms.Button();
            this.btnStartStopGetRecords = new System.Windows.Forms.Button();
            this.recordsListBox = new System.Windows.Forms.ListBox();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.btnCreateClock = new System.Windows.Forms.Button();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btnUsePcChecking = new System.Windows.Forms.Button();
            this.btnSendWeekReserveList = new System.Windows.Forms.Button();
            this.lblMsg = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnSendDayMealsData = new System.Windows.Forms.Button();
            this.btnSendValidList = new System.Windows.Forms.Button();
            this.btnRestaurantClockTestConnection = new System.Windows.Forms.Button();
            this.btnCreateRestaurantClock = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.ConnectionTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.addressNUP)).BeginInit();
            this.TcpIpPanel.SuspendLayout();
            this.SerialPanel.SuspendLayout();
            this.ClockTabPage.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.ConnectionTabPage);
            this.tabControl1.Controls.Add(this.ClockTabPage);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(631, 510);
            this.tabControl1.TabIndex = 0;
            // 
            // ConnectionTabPage
            // 
            this.ConnectionTabPage.Controls.Add(this.readTimeoutTextBox);
            this.ConnectionTabPage.Controls.Add(this.writeTimeoutTextBox);
            this.ConnectionTabPage.Controls.Add(this.waitBeforReadTextBox);
            this.ConnectionTabPage.Controls.Add(this.label4);
            this.ConnectionTabPage.Controls.Add(this.label5);
            this.ConnectionTabPage.Controls.Add(this.label9);
            this.ConnectionTabPage.Controls.Add(this.label10);
            this.ConnectionTabPage.Controls.Add(this.label11);
            this.ConnectionTabPage.Controls.Add(this.label12);
            this.ConnectionTabPage.Controls.Add(this.addressNUP);
            this.ConnectionTabPage.Controls.Add(this.label8);
            this.ConnectionTabPage.Controls.Add(this.protocolTypeCombobox);
            this.ConnectionTabPage.Controls.Add(this.label7);
            this.ConnectionTabPage.Controls.Add(this.TcpIpPanel);
            this.ConnectionTabPage.Controls.Add(this.TcpIpRadioButton);
            this.ConnectionTabPage.Controls.Add(this.SerialPanel);
            this.ConnectionTabPage.Controls.Add(this.SerialRadioButton);
            this.ConnectionTabPage.Location = new System.Drawing.Point(4, 22);
            this.ConnectionTabPage.Name = "ConnectionTabPage";
            this.ConnectionTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.ConnectionTabPage.Size = new System.Drawing.Size(623, 484);
            this.ConnectionTabPage.TabIndex = 0;
            this.ConnectionTabPage.Text = "Connection";
            this.ConnectionTabPage.UseVisualStyleBackColor = true;
            // 
            // readTimeoutTextBox
            // 
            this.readTimeoutTextBox.Location = new System.Drawing.Point(113, 347);
            this.readTimeoutTextBox.Name = "readTimeoutTextBox";
            this.readTimeoutTextBox.Size = new System.Drawing.Size(65, 20);
            this.readTimeoutTextBox.TabIndex = 22;
            this.readTimeoutTextBox.Text = "1000";
            // 
            // writeTimeoutTextBox
            // 
            this.writeTimeoutTextBox.Location = new System.Drawing.Point(113, 373);
            this.writeTimeoutTextBox.Name = "writeTimeoutTextBox";
            this.writeTimeoutTextBox.Size = new System.Drawing.Size(65, 20);
            this.writeTimeoutTextBox.TabIndex = 21;
            this.writeTimeoutTextBox.Text = "500";
            // 
            // waitBeforReadTextBox
            // 
            this.waitBeforReadTextBox.Location = new System.Drawing.Point(113, 399);
            this.waitBeforReadTextBox.Name = "waitBeforReadTextBox";
            this.waitBeforReadTextBox.Size = new System.Drawing.Size(65, 20);
            this.waitBeforReadTextBox.TabIndex = 20;
            this.waitBeforReadTextBox.Text = "0";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label4.Location = new System.Drawing.Point(184, 402);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 19;
            this.label4.Text = "(ms)";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label5.Location = new System.Drawing.Point(184, 376);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(26, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "(ms)";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label9.Location = new System.Drawing.Point(184, 350);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(26, 13);
            this.label9.TabIndex = 17;
            this.label9.Text = "(ms)";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label10.Location = new System.Drawing.Point(18, 402);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(89, 13);
            this.label10.TabIndex = 16;
            this.label10.Text = "Wait befor read : ";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label11.Location = new System.Drawing.Point(18, 376);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(78, 13);
            this.label11.TabIndex = 15;
            this.label11.Text = "Write timeout : ";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(18, 350);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(79, 13);
            this.label12.TabIndex = 14;
            this.label12.Text = "Read timeout : ";
            // 
            // addressNUP
            // 
            this.addressNUP.Location = new System.Drawing.Point(103, 285);
            this.addressNUP.Maximum = new decimal(new int[] { 32, 0, 0, 0 });
            this.addressNUP.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.addressNUP.Name = "addressNUP";
            this.addressNUP.Size = new System.Drawing.Size(51, 20);
            this.addressNUP.TabIndex = 11;
            this.addressNUP.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.addressNUP.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label8.Location = new System.Drawing.Point(18, 287);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(51, 13);
            this.label8.TabIndex = 13;
            this.label8.Text = "Address :";
            // 
            // protocolTypeCombobox
            // 
            this.protocolTypeCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.protocolTypeCombobox.FormattingEnabled = true;
            this.protocolTypeCombobox.Items.AddRange(new object[] {
            "RS-232",
            "RS-485"});
            this.protocolTypeCombobox.Location = new System.Drawing.Point(103, 258);
            this.protocolTypeCombobox.Name = "protocolTypeCombobox";
            this.protocolTypeCombobox.Size = new System.Drawing.Size(137, 21);
            this.protocolTypeCombobox.TabIndex = 10;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label7.Location = new System.Drawing.Point(18, 261);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(79, 13);
            this.label7.TabIndex = 12;
            this.label7.Text = "Protocol Type :";
            // 
            // TcpIpPanel
            // 
            this.TcpIpPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TcpIpPanel.Controls.Add(this.btnShowActiveNetworkModules);
            this.TcpIpPanel.Controls.Add(this.IPAdressTextBox);
            this.TcpIpPanel.Controls.Add(this.label3);
            this.TcpIpPanel.Enabled = false;
            this.TcpIpPanel.Location = new System.Drawing.Point(21, 184);
            this.TcpIpPanel.Name = "TcpIpPanel";
            this.TcpIpPanel.Size = new System.Drawing.Size(487, 52);
            this.TcpIpPanel.TabIndex = 3;
            // 
            // btnShowActiveNetworkModules
            // 
            this.btnShowActiveNetworkModules.Location = new System.Drawing.Point(214, 12);
            this.btnShowActiveNetworkModules.Name = "btnShowActiveNetworkModules";
            this.btnShowActiveNetworkModules.Size = new System.Drawing.Size(26, 23);
            this.btnShowActiveNetworkModules.TabIndex = 2;
            this.btnShowActiveNetworkModules.Text = "...";
            this.btnShowActiveNetworkModules.UseVisualStyleBackColor = true;
            this.btnShowActiveNetworkModules.Click += new System.EventHandler(this.btnShowActiveNetworkModules_Click);
            // 
            // IPAdressTextBox
            // 
            this.IPAdressTextBox.Location = new System.Drawing.Point(87, 14);
            this.IPAdressTextBox.Name = "IPAdressTextBox";
            this.IPAdressTextBox.Size = new System.Drawing.Size(121, 20);
            this.IPAdressTextBox.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(17, 17);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "IP Address :";
            // 
            // TcpIpRadioButton
            // 
            this.TcpIpRadioButton.AutoSize = true;
            this.TcpIpRadioButton.Location = new System.Drawing.Point(21, 161);
            this.TcpIpRadioButton.Name = "TcpIpRadioButton";
            this.TcpIpRadioButton.Size = new System.Drawing.Size(61, 17);
            this.TcpIpRadioButton.TabIndex = 2;
            this.TcpIpRadioButton.Text = "TCP/IP";
            this.TcpIpRadioButton.UseVisualStyleBackColor = true;
            this.TcpIpRadioButton.CheckedChanged += new System.EventHandler(this.SerialRadioButton_CheckedChanged);
            // 
            // SerialPanel
            // 
            this.SerialPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SerialPanel.Controls.Add(this.parityCombobox);
            this.SerialPanel.Controls.Add(this.label2);
            this.SerialPanel.Controls.Add(this.baudRateCombobox);
            this.SerialPanel.Controls.Add(this.label1);
            this.SerialPanel.Controls.Add(this.serialPortsCombobox);
            this.SerialPanel.Controls.Add(this.label6);
            this.SerialPanel.Location = new System.Drawing.Point(21, 53);
            this.SerialPanel.Name = "SerialPanel";
            this.SerialPanel.Size = new System.Drawing.Size(487, 77);
            this.SerialPanel.TabIndex = 1;
            // 
            // parityCombobox
            // 
            this.parityCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.parityCombobox.FormattingEnabled = true;
            this.parityCombobox.Location = new System.Drawing.Point(341, 40);
            this.parityCombobox.Name = "parityCombobox";
            this.parityCombobox.Size = new System.Drawing.Size(121, 21);
            this.parityCombobox.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(296, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(39, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Parity :";
            // 
            // baudRateCombobox
            // 
            this.baudRateCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.baudRateCombobox.FormattingEnabled = true;
            this.baudRateCombobox.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.baudRateCombobox.Location = new System.Drawing.Point(87, 40);
            this.baudRateCombobox.Name = "baudRateCombobox";
            this.baudRateCombobox.Size = new System.Drawing.Size(121, 21);
            this.baudRateCombobox.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(17, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Baud Rate :";
            // 
            // serialPortsCombobox
            // 
            this.serialPortsCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serialPortsCombobox.FormattingEnabled = true;
            this.serialPortsCombobox.Location = new System.Drawing.Point(87, 13);
            this.serialPortsCombobox.Name = "serialPortsCombobox";
            this.serialPortsCombobox.Size = new System.Drawing.Size(121, 21);
            this.serialPortsCombobox.TabIndex = 2;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label6.Location = new System.Drawing.Point(17, 16);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(32, 13);
            this.label6.TabIndex = 1;
            this.label6.Text = "Port :";
            // 
            // SerialRadioButton
            // 
            this.SerialRadioButton.AutoSize = true;
            this.SerialRadioButton.Checked = true;
            this.SerialRadioButton.Location = new System.Drawing.Point(21, 30);
            this.SerialRadioButton.Name = "SerialRadioButton";
            this.SerialRadioButton.Size = new System.Drawing.Size(73, 17);
            this.SerialRadioButton.TabIndex = 0;
            this.SerialRadioButton.TabStop = true;
            this.SerialRadioButton.Text = "Serial Port";
            this.SerialRadioButton.UseVisualStyleBackColor = true;
            this.SerialRadioButton.CheckedChanged += new System.EventHandler(this.SerialRadioButton_CheckedChanged);
            // 
            // ClockTabPage
            // 
            this.ClockTabPage.Controls.Add(this.btnPreviewRecords);
            this.ClockTabPage.Controls.Add(this.label14);
            this.ClockTabPage.Controls.Add(this.txtboxMsg2);
            this.ClockTabPage.Controls.Add(this.rbDeny);
            this.ClockTabPage.Controls.Add(this.rbOK);
            this.ClockTabPage.Controls.Add(this.label13);
            this.ClockTabPage.Controls.Add(this.txtboxMsg1);
            this.ClockTabPage.Controls.Add(this.btnStartPCChecking);
            this.ClockTabPage.Controls.Add(this.btnStartStopGetRecords);
            this.ClockTabPage.Controls.Add(this.recordsListBox);
            this.ClockTabPage.Controls.Add(this.btnTestConnection);
            this.ClockTabPage.Controls.Add(this.btnCreateClock);
            this.ClockTabPage.Location = new System.Drawing.Point(4, 22);
            this.ClockTabPage.Name = "ClockTabPage";
            this.ClockTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.ClockTabPage.Size = new System.Drawing.Size(623, 484);
            this.ClockTabPage.TabIndex = 1;
            this.ClockTabPage.Text = "Clock";
            this.ClockTabPage.UseVisualStyleBackColor = true;
            // 
            // btnPreviewRecords
            // 
            this.btnPreviewRecords.Location = new System.Drawing.Point(164, 135);
            this.btnPreviewRecords.Name = "btnPreviewRecords";
            this.btnPreviewRecords.Size = new System.Drawing.Size(112, 32);
            this.btnPreviewRecords.TabIndex = 11;
            this.btnPreviewRecords.Text = "Preview Records";
            this.btnPreviewRecords.UseVisualStyleBackColor = true;
            this.btnPreviewRecords.Click += new System.EventHandler(this.btnPreviewRecords_Click);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(329, 257);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(65, 13);
            this.label14.TabIndex = 10;
            this.label14.Text = "Message 2 :";
            // 
            // txtboxMsg2
            // 
            this.txtboxMsg2.Location = new System.Drawing.Point(332, 273);
            this.txtboxMsg2.Name = "txtboxMsg2";
            this.txtboxMsg2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.txtboxMsg2.Size = new System.Drawing.Size(252, 20);
            this.txtboxMsg2.TabIndex = 9;
            this.txtboxMsg2.Text = "پیغام 2";
            // 
            // rbDeny
            // 
            this.rbDeny.AutoSize = true;
            this.rbDeny.Location = new System.Drawing.Point(499, 313);
            this.rbDeny.Name = "rbDeny";
            this.rbDeny.Size = new System.Drawing.Size(50, 17);
            this.rbDeny.TabIndex = 8;
            this.rbDeny.Text = "Deny";
            this.rbDeny.UseVisualStyleBackColor = true;
            // 
            // rbOK
            // 
            this.rbOK.AutoSize = true;
            this.rbOK.Checked = true;
            this.rbOK.Location = new System.Drawing.Point(332, 313);
            this.rbOK.Name = "rbOK";
            this.rbOK.Size = new System.Drawing.Size(40, 17);
            this.rbOK.TabIndex = 7;
            this.rbOK.TabStop = true;
            this.rbOK.Text = "OK";
            this.rbOK.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(329, 203);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(65, 13);
            this.label13.TabIndex = 6;
            this.label13.Text = "Message 1 :";
            // 
            // txtboxMsg1
            // 
            this.txtboxMsg1.Location = new System.Drawing.Point(332, 219);
            this.txtboxMsg1.Name = "txtboxMsg1";
            this.txtboxMsg1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.txtboxMsg1.Size = new System.Drawing.Size(252, 20);
            this.txtboxMsg1.TabIndex = 5;
            this.txtboxMsg1.Text = "پیغام 1";
            // 
            // btnStartPCChecking
            // 
            this.btnStartPCChecking.Location = new System.Drawing.Point(399, 135);
            this.btnStartPCChecking.Name = "btnStartPCChecking";
            this.btnStartPCChecking.Size = new System.Drawing.Size(150, 32);
            this.btnStartPCChecking.TabIndex = 4;
            this.btnStartPCChecking.Text = "Start PC Checking";
            this.btnStartPCChecking.UseVisualStyleBackColor = true;
            this.btnStartPCChecking.Click += new System.EventHandler(this.btnStartPCChecking_Click);
            // 
            // btnStartStopGetRecords
            // 
            this.btnStartStopGetRecords.Location = new System.Drawing.Point(8, 135);
            this.btnStartStopGetRecords.Name = "btnStartStopGetRecords";
            this.btnStartStopGetRecords.Size = new System.Drawing.Size(150, 32);
            this.btnStartStopGetRecords.TabIndex = 3;
            this.btnStartStopGetRecords.Text = "Start Get Records";
            this.btnStartStopGetRecords.UseVisualStyleBackColor = true;
            this.btnStartStopGetRecords.Click += new System.EventHandler(this.btnStartStopGetRecords_Click);
            // 
            // recordsListBox
            // 
            this.recordsListBox.FormattingEnabled = true;
            this.recordsListBox.Location = new System.Drawing.Point(8, 173);
            this.recordsListBox.Name = "recordsListBox";
            this.recordsListBox.Size = new System.Drawing.Size(268, 303);
            this.recordsListBox.TabIndex = 2;
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Location = new System.Drawing.Point(206, 63);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(226, 40);
            this.btnTestConnection.TabIndex = 1;
            this.btnTestConnection.Text = "Test Connection";
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // btnCreateClock
            // 
            this.btnCreateClock.Location = new System.Drawing.Point(206, 6);
            this.btnCreateClock.Name = "btnCreateClock";
            this.btnCreateClock.Size = new System.Drawing.Size(226, 42);
            this.btnCreateClock.TabIndex = 0;
            this.btnCreateClock.Text = "Create Clock";
            this.btnCreateClock.UseVisualStyleBackColor = true;
            this.btnCreateClock.Click += new System.EventHandler(this.btnCreateClock_Click);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.btnUsePcChecking);
            this.tabPage1.Controls.Add(this.btnSendWeekReserveList);
            this.tabPage1.Controls.Add(this.lblMsg);
            this.tabPage1.Controls.Add(this.progressBar1);
            this.tabPage1.Controls.Add(this.btnSendDayMealsData);
            this.tabPage1.Controls.Add(this.btnSendValidList);
            this.tabPage1.Controls.Add(this.btnRestaurantClockTestConnection);
            this.tabPage1.Controls.Add(this.btnCreateRestaurantClock);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(623, 484);
            this.tabPage1.TabIndex = 2;
            this.tabPage1.Text = "Restaurant";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // btnUsePcChecking
            // 
            this.btnUsePcChecking.Location = new System.Drawing.Point(333, 247);
            this.btnUsePcChecking.Name = "btnUsePcChecking";
            this.btnUsePcChecking.Size = new System.Drawing.Size(172, 35);
            this.btnUsePcChecking.TabIndex = 8;
            this.btnUsePcChecking.Text = "Start Reserve PC Checking";
            this.btnUsePcChecking.UseVisualStyleBackColor = true;
            this.btnUsePcChecking.Click += new System.EventHandler(this.btnUsePcChecking_Click);
            // 
            // btnSendWeekReserveList
            // 
            this.btnSendWeekReserveList.Location = new System.Drawing.Point(85, 247);
            this.btnSendWeekReserveList.Name = "btnSendWeekReserveList";
            this.btnSendWeekReserveList.Size = new System.Drawing.Size(172, 35);
            this.btnSendWeekReserveList.TabIndex = 7;
            this.btnSendWeekReserveList.Text = "Send Week Reserve List";
            this.btnSendWeekReserveList.UseVisualStyleBackColor = true;
            this.btnSendWeekReserveList.Click += new System.EventHandler(this.btnSendWeekReserveList_Click);
            // 
            // lblMsg
            // 
            this.lblMsg.AutoSize = true;
            this.lblMsg.Location = new System.Drawing.Point(8, 437);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(26, 13);
            this.lblMsg.TabIndex = 6;
            this.lblMsg.Text = "msg";
            this.lblMsg.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(8, 453);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(201, 23);
            this.progressBar1.TabIndex = 5;
            this.progressBar1.Visible = false;
            // 
            // btnSendDayMealsData
            // 
            this.btnSendDayMealsData.Location = new System.Drawing.Point(222, 169);
            this.btnSendDayMealsData.Name = "btnSendDayMealsData";
            this.btnSendDayMealsData.Size = new System.Drawing.Size(172, 35);
            this.btnSendDayMealsData.TabIndex = 4;
            this.btnSendDayMealsData.Text = "Send Day Meals Data";
            this.btnSendDayMealsData.UseVisualStyleBackColor = true;
            this.btnSendDayMealsData.Click += new System.EventHandler(this.btnSendDayMealsData_Click);
            // 
            // btnSendValidList
            // 
            this.btnSendValidList.Location = new System.Drawing.Point(8, 145);
            this.btnSendValidList.Name = "btnSendValidList";
            this.btnSendValidList.Size = new System.Drawing.Size(172, 35);
            this.btnSendValidList.TabIndex = 3;
            this.btnSendValidList.Text = "Send Valid List";
            this.btnSendValidList.UseVisualStyleBackColor = true;
            this.btnSendValidList.Click += new System.EventHandler(this.btnSendValidList_Click);
            // 
            // btnRestaurantClockTestConnection
            // 
            this.btnRestaurantClockTestConnection.Location = new System.Drawing.Point(190, 81);
            this.btnRestaurantClockTestConnection.Name = "btnRestaurantClockTestConnection";
            this.btnRestaurantClockTestConnection.Size = new System.Drawing.Size(229, 40);
            this.btnRestaurantClockTestConnection.TabIndex = 2;
            this.btnRestaurantClockTestConnection.Text = "Test Connection";
            this.btnRestaurantClockTestConnection.UseVisualStyleBackColor = true;
            this.btnRestaurantClockTestConnection.Click += new System.EventHandler(this.btnRestaurantClockTestConnection_Click);
            // 
            // btnCreateRestaurantClock
            // 
            this.btnCreateRestaurantClock.Location = new System.Drawing.Point(190, 15);
            this.btnCreateRestaurantClock.Name = "btnCreateRestaurantClock";
            this.btnCreateRestaurantClock.Size = new System.Drawing.Size(229, 47);
            this.btnCreateRestaurantClock.TabIndex = 0;
            this.btnCreateRestaurantClock.Text = "Create Restaurant Clock";
            this.btnCreateRestaurantClock.UseVisualStyleBackColor = true;
            this.btnCreateRestaurantClock.Click += new System.EventHandler(this.btnCreateRestaurantClock_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(631, 510);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BRIRARIAClock Demo";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.ConnectionTabPage.ResumeLayout(false);
            this.ConnectionTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.addressNUP)).EndInit();
            this.TcpIpPanel.ResumeLayout(false);
            this.TcpIpPanel.PerformLayout();
            this.SerialPanel.ResumeLayout(false);
            this.SerialPanel.PerformLayout();
            this.ClockTabPage.ResumeLayout(false);
            this.ClockTabPage.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Hosts the Connection, Clock and Restaurant tabs and fills the whole client area.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage ConnectionTabPage;
        /// <summary>
        /// Starts checked, so at startup the serial panel is enabled and the TCP/IP panel is
        /// disabled. Both radio buttons share SerialRadioButton_CheckedChanged.
        /// </summary>
        private System.Windows.Forms.RadioButton SerialRadioButton;
        private System.Windows.Forms.TabPage ClockTabPage;
        private System.Windows.Forms.Panel SerialPanel;
        /// <summary>
        /// Holds COM1 to COM255 after PrepareSerialPorts, and its index plus one is the port
        /// number.
        /// </summary>
        private System.Windows.Forms.ComboBox serialPortsCombobox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox parityCombobox;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Item text is parsed as the baud rate, so the entries must stay numeric.
        /// </summary>
        private System.Windows.Forms.ComboBox baudRateCombobox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton TcpIpRadioButton;
        /// <summary>
        /// Enabled only while TCP/IP is chosen, which also gates the network module picker button
        /// inside it.
        /// </summary>
        private System.Windows.Forms.Panel TcpIpPanel;
        /// <summary>
        /// Passed as typed to the TCP/IP factory; the network module picker can fill it.
        /// </summary>
        private System.Windows.Forms.TextBox IPAdressTextBox;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Limited to 1 to 32. Both create handlers convert its decimal Value to the clock address.
        /// </summary>
        private System.Windows.Forms.NumericUpDown addressNUP;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox protocolTypeCombobox;
        private System.Windows.Forms.Label label7;
        /// <summary>
        /// Replaces _clock on every successful click.
        /// </summary>
        private System.Windows.Forms.Button btnCreateClock;
        private System.Windows.Forms.Button btnTestConnection;
        /// <summary>
        /// The three timing boxes are parsed with Convert.ToInt32 on each create click, with
        /// defaults of 1000, 500 and 0 ms.
        /// </summary>
        private System.Windows.Forms.TextBox readTimeoutTextBox;
        private System.Windows.Forms.TextBox writeTimeoutTextBox;
        private System.Windows.Forms.TextBox waitBeforReadTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button btnStartStopGetRecords;
        /// <summary>
        /// Filled by Get Records and Preview Records.
        /// </summary>
        private System.Windows.Forms.ListBox recordsListBox;
        private System.Windows.Forms.Button btnStartPCChecking;
        private System.Windows.Forms.RadioButton rbDeny;
        /// <summary>
        /// Its Checked state decides accept or deny in StartPCChecking replies and whether the
        /// record is advanced. rbDeny is the other choice in the same group.
        /// </summary>
        private System.Windows.Forms.RadioButton rbOK;
        private System.Windows.Forms.Label label13;
        /// <summary>
        /// First message text of each PC check reply; txtboxMsg2 supplies the second.
        /// </summary>
        private System.Windows.Forms.TextBox txtboxMsg1;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtboxMsg2;
        private System.Windows.Forms.Button btnPreviewRecords;
        /// <summary>
        /// The Restaurant tab; its buttons all work on _restaurantClock.
        /// </summary>
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button btnCreateRestaurantClock;
        private System.Windows.Forms.Button btnRestaurantClockTestConnection;
        private System.Windows.Forms.Button btnSendValidList;
        private System.Windows.Forms.Button btnSendDayMealsData;
        private System.Windows.Forms.Label lblMsg;
        /// <summary>
        /// Hidden except while day meals are being sent.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button btnSendWeekReserveList;
        private System.Windows.Forms.Button btnUsePcChecking;
        /// <summary>
        /// The ... button in the TCP/IP panel that opens FrmActiveNetworkModules.
        /// </summary>
        private System.Windows.Forms.Button btnShowActiveNetworkModules;
        /// <summary>
        /// Nothing in InitializeComponent assigns it, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
