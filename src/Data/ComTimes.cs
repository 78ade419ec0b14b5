/*
 * Stores how long to wait for results from an OBD adapter: one `ComTimes` entry per protocol
 * number, plus a separate `ATWaitForResult`. `ComTimesList` keeps these values in an XML file
 * under the user's roaming application data. `DeserializeFromXml` loads the file, or falls back to
 * defaults when it cannot. `GetTimesByProtocolId` finds the entry for a protocol. The two `Inc`
 * methods step a wait time upward and report whether it is still within the 320 limit.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml.Serialization;

namespace VALNEBEX.Data
{
    /// <summary>
    /// One protocol's wait settings; `ProtocolNo` is the key that `GetTimesByProtocolId` matches
    /// on.
    /// </summary>
    [Serializable]
    public class ComTimes
    {
        public int ProtocolNo { get; set; }

        public string ProtocolName { get; set; }

        public int DTCWaitForResult { get; set; }

        public int PARWaitForResult { get; set; }

        /// <summary>
        /// `XmlSerializer` needs this public parameterless constructor to rebuild entries when the
        /// file is read back.
        /// </summary>
        public ComTimes()
        {
        }

        public ComTimes(int protocolNo, string protocolName, int DTCWaitForResult, int PARWaitForResult)
        {
            this.ProtocolNo = protocolNo;
            this.ProtocolName = protocolName;
            this.DTCWaitForResult = DTCWaitForResult;
            this.PARWaitForResult = PARWaitForResult;
        }
    }

    public class ComTimesList
    {
        /// <summary>
        /// Per-user file under roaming application data. Nothing in this class creates the VALNEBEX
        /// folder.
        /// </summary>
        static string filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\VALNEBEX\VALNEBEX.times.xml";

        /// <summary>
        /// This value is kept apart from the per-protocol list; `SetDefaultTime` resets it, but
        /// `SetDefaultPAR` does not.
        /// </summary>
        public int ATWaitForResult { get; set; }

        public List<ComTimes> comTimes { get; set; }

        public ComTimesList()
        {
            comTimes = new List<ComTimes>();
        }

        /// <summary>
        /// Replaces the whole list with nine entries, protocol numbers 1 to 9, with both times set
        /// to `time`; for example, `SetDefaultTime(20)` gives every entry 20/20 and sets
        /// `ATWaitForResult` to 20.
        /// </summary>
        public void SetDefaultTime(int time)
        {
            comTimes.Clear();
            this.ATWaitForResult = time;
            comTimes.Add(new ComTimes(1, "SAE J1850 PWM", time, time));
            comTimes.Add(new ComTimes(2, "SAE J1850 VPW", time, time));
            comTimes.Add(new ComTimes(3, "ISO 9141-2", time, time));
            comTimes.Add(new ComTimes(4, "ISO 14230-4 KWP (bound init)", time, time));
            comTimes.Add(new ComTimes(5, "ISO 14230-4 KWP (fast init)", time, time));
            comTimes.Add(new ComTimes(6, "ISO 15765-4 CAN (11 bit ID, 500 kbaud)", time, time));
            comTimes.Add(new ComTimes(7, "ISO 15765-4 CAN (29 bit ID, 500 kbaud)", time, time));
            comTimes.Add(new ComTimes(8, "ISO 15765-4 CAN (11 bit ID, 250 kbaud)", time, time));
            comTimes.Add(new ComTimes(9, "ISO 15765-4 CAN (29 bit ID, 250 kbaud)", time, time));
        }

        /// <summary>
        /// Builds the same nine-entry list as `SetDefaultTime`, but leaves `ATWaitForResult` as it
        /// was.
        /// </summary>
        public void SetDefaultPAR(int time)
        {
            comTimes.Clear();
            comTimes.Add(new ComTimes(1, "SAE J1850 PWM", time, time));
            comTimes.Add(new ComTimes(2, "SAE J1850 VPW", time, time));
            comTimes.Add(new ComTimes(3, "ISO 9141-2", time, time));
            comTimes.Add(new ComTimes(4, "ISO 14230-4 KWP (bound init)", time, time));
            comTimes.Add(new ComTimes(5, "ISO 14230-4 KWP (fast init)", time, time));
            comTimes.Add(new ComTimes(6, "ISO 15765-4 CAN (11 bit ID, 500 kbaud)", time, time));
            comTimes.Add(new ComTimes(7, "ISO 15765-4 CAN (29 bit ID, 500 kbaud)", time, time));
            comTimes.Add(new ComTimes(8, "ISO 15765-4 CAN (11 bit ID, 250 kbaud)", time, time));
            comTimes.Add(new ComTimes(9, "ISO 15765-4 CAN (29 bit ID, 250 kbaud)", time, time));
        }

        /// <summary>
        /// Returns the first entry whose `ProtocolNo` matches. With no match it returns a new
        /// "Auto" object with 100/100 that is not in the list, so changes made to it are not kept.
        /// </summary>
        public ComTimes GetTimesByProtocolId(int protocolId)
        {
            ComTimes defaultTimes = new ComTimes(0, "Auto", 100, 100);
            foreach (ComTimes ct in comTimes)
            {
                if (ct.ProtocolNo == protocolId)
                    return ct;
            }
            return defaultTimes;
        }

        /// <summary>
        /// Writes the whole object, overwriting the file; if anything fails, such as a missing
        /// VALNEBEX folder, the error is swallowed and nothing is saved.
        /// </summary>
        public void SerializeToXml()
        {
            StreamWriter myWriter = null;
            try
            {
                myWriter = new StreamWriter(filePath);
                XmlSerializer mySerializer = new XmlSerializer(typeof(ComTimesList), new[] { typeof(ComTimes) });
                mySerializer.Serialize(myWriter, this);
                myWriter.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (myWriter != null) { myWriter.Dispose(); }
            }
        }

        /// <summary>
        /// Reads into a separate instance and copies across only `ATWaitForResult` and the list
        /// reference; the current list is replaced, not merged.
        /// </summary>
        public void DeserializeFromXml()
        {
            StreamReader myReader = null;
            try
            {
                myReader = new StreamReader(filePath);
                XmlSerializer mySerializer = new XmlSerializer(typeof(ComTimesList), new[] { typeof(ComTimes) });
                ComTimesList myData = (ComTimesList)mySerializer.Deserialize(myReader);
                this.ATWaitForResult = myData.ATWaitForResult;
                this.comTimes = myData.comTimes;

            }
            catch (Exception)
            {
                // Any failure, for example a missing file or malformed XML, resets everything to
                // nine protocols at 20 and sets `ATWaitForResult` to 20.
                this.SetDefaultTime(20);
            }
            finally
            {
                if (myReader != null) { myReader.Dispose(); }
            }
        }

        /// <summary>
        /// Zero jumps to 20; any other value grows by 50. Starting from 0, the sequence is 20, 70,
        /// 120, 170, 220, 270, 320, all returning true, then 370, which returns false but is still
        /// stored.
        /// </summary>
        public bool IncATWaitForResult()
        {
            if (this.ATWaitForResult == 0)
            {
                this.ATWaitForResult = 20;
            }
            else
            {
                this.ATWaitForResult += 50;
            }
            if (this.ATWaitForResult > 320)
                return false;

            return true;
        }

        /// <summary>
        /// Both times on the entry move together, but only `PARWaitForResult` is checked against
        /// 320. For a protocol number not in the list, the change lands on the throwaway default
        /// from `GetTimesByProtocolId`.
        /// </summary>
        public bool IncTimesByProtocolId(int protNo)
        {
            ComTimes ct = this.GetTimesByProtocolId(protNo);
            if (ct.PARWaitForResult == 0)
            {
                ct.PARWaitForResult = 20;
                ct.DTCWaitForResult = 20;
            }
            else
            {
                ct.PARWaitForResult += 50;
                ct.DTCWaitForResult += 50;
            }
            if (ct.PARWaitForResult > 320)
                return false;

            return true;
        }
    }
}
