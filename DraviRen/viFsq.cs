using System;
using System.Globalization;
using System.IO;
using wsIO;
using System.Windows.Forms;

namespace DraviRen
{
    public class viFsq : wsInstr
    {
        #region ---- 【variables】 ----

        private int average;
        private decimal refer;
        private decimal span;
        private decimal rbw;
        private decimal vbw;
        private string att;
        private bool attAuto;
        private decimal fmin, fmax, pmin, pmax;

        #endregion

        public int Average
        {
            get { return average; }
            set { average = value; }
        }
        public decimal Span
        {
            get { return span; }
            set { span = value; }
        }
        public decimal Refer
        {
            get { return refer; }
            set { refer = value; }
        }
        public decimal RBW
        {
            get { return rbw; }
            set { rbw = value; }
        }


        public decimal VBW
        {
            get { return vbw; }
            set { vbw = value; }
        }
        public string Att
        {
            get { return att; }
            set { att = value; }
        }
        public bool AttAuto
        {
            get { return attAuto; }
            set { attAuto = value; }
        }


        public decimal Fmin
        {
            set { fmin = value; }
            get { return fmin; }
        }
        public decimal Fmax
        {
            set { fmax = value; }
            get { return fmax; }
        }
        public decimal Pmin
        {
            set { pmin = value; }
            get { return pmin; }
        }
        public decimal Pmax
        {
            set { pmax = value; }
            get { return pmax; }
        }

        /// <summary>
        /// Defaults: one sweep per reading, reference level 0, both bandwidths 100 kHz, and
        /// attenuation on automatic.
        /// </summary>
        public viFsq()
        {
            average = 1;
            span = 100;
            refer = 0;
            rbw = 100 * 1000;
            vbw = 100 * 1000;
            att = "auto";
            attAuto = true;
            fmin = 0;
            fmax = 20000;
            pmin = -90;
            pmax = 15;
        }

        #region ---- 【Method】 ----


        /// <summary>
        /// FSQ Cal enable
        /// </summary>
        /// <param name="on_off">ON or OFF</param>
        /// <returns>Return error code</returns>
        public virtual int CalAuto(bool on_off)
        {
            if (on_off)
                return instr.Write("Cal:Auto ON");
            else
                return instr.Write("Cal:Auto OFF");
        }
        /// <summary>
        /// Setting FSQ reference level
        /// </summary>
        /// <param name="refer">Reference level</param>
        /// <returns>Return error code</returns>
        public virtual int SetRefer(decimal refer)
        {
            return instr.Write("DISP:WIND:TRAC:Y:RLEV " + refer.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Setting FSQ attenuation
        /// 0~50
        /// </summary>
        /// <param name="att">衰减(0-50db),Step20</param>
        /// <returns>Return error code</returns>
        public virtual int SetAtt(decimal att)
        {
            // When attAuto is set, the att argument is ignored and automatic attenuation is
            // switched on instead.
            if (attAuto)
                return instr.Write("POW:ATT:Auto ON");
            else
                return instr.Write("POW:ATT " + att.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Queary FSQ attenuation
        /// </summary>
        /// <param name="att">Attenuation, or "Auto"</param>
        /// <returns>Return error code</returns>
        public int QueryAtt(out string att)
        {
            att = "Error";
            if (instr.Read("POW:ATT:Auto?", ref att) < 0)
                return ErrorCode;
            // The auto-attenuation query answers 1 or 0. A reply containing "1" is reported as
            // "Auto", and only otherwise is the numeric value fetched.
            if (att.Contains("1"))
            {
                att = "Auto";
                return ErrorCode;
            }
            else
            {
                if (instr.Read("POW:ATT?", ref att) < 0)
                    return ErrorCode;
                // The instrument reply ends with a newline, which is removed so the caller gets
                // the bare value.
                att = att.Replace("\n", string.Empty);

                return ErrorCode;
            }
        }
        /// <summary>
        /// Setting FSQ attenuation
        /// 0~50 or Auto
        /// </summary>
        /// <param name="att">衰减(0-50db),Step20,</param>
        /// <returns>Return error code</returns>
        public virtual int SetAtt(string att)
        {
            // Any string containing "AUTO", in any case, selects automatic attenuation. Any other
            // string is sent to the instrument as it stands, and the attAuto flag is updated to
            // match.
            if (att.ToUpper().Contains("AUTO"))
            {
                attAuto = true;
                return instr.Write("POW:ATT:Auto ON");
            }
            else
            {
                attAuto = false;
                return instr.Write("POW:ATT " + att);
            }
        }
        /// <summary>
        /// Setting FSQ center frequency,
        /// 100KHz~7.5GHz
        /// </summary>
        /// <param name="freq">频率设置MHz</param>
        /// <returns>Return error code</returns>
        public virtual int SetFrequency(double freq)
        {
            // The frequency is sent in MHz with no space before the unit, with a point as the
            // decimal separator whatever the current culture.
            return instr.Write("SENS:FREQ:CENT " + freq.ToString(CultureInfo.InvariantCulture) + "MHz");

        }
        /// <summary>
        /// Setting FSQ frequency Span
        /// </summary>
        /// <param name="span">频率跨度设置Hz</param>
        /// <returns>Return error code</returns>
        public virtual int SetSpan(decimal span)
        {
            return instr.Write("SENS:FREQ:SPAN " + span.ToString(CultureInfo.InvariantCulture) + " Hz");
        }

        /// <summary>
        /// Setting RBW
        /// 1Hz~3MHz
        /// </summary>
        /// <param name="rbw">分辨率带宽设置:Hz</param>
        /// <returns>Return error code</returns>
        public virtual int SetRbw(decimal rbw)
        {
            return instr.Write("SENS:BAND:RES " + rbw.ToString(CultureInfo.InvariantCulture) + " Hz");
        }
        /// <summary>
        /// Setting VBW
        /// 1Hz~3MHz
        /// </summary>
        /// <param name="vbw">视频带宽:Hz</param>
        /// <returns>Return error code</returns>
        public virtual int SetVbw(decimal vbw)
        {
            return instr.Write("SENS:BAND:VID " + vbw.ToString(CultureInfo.InvariantCulture) + " Hz");
        }
        /// <summary>
        /// Setting FSQ trigger : single sweep
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int TrigOff()
        {
            return instr.Write("INIT:CONT OFF");
        }

        /// <summary>
        /// Setting FSQ trigger : Continue
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int TrigCount()
        {
            return instr.Write("INIT:CONT ON");
        }

        /// <summary>
        /// Setting FSQ trigger once
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int TrigOnce()
        {
            // The *WAI makes the *ESR? reply wait for the sweep to finish, so the read below
            // blocks until the sweep is done.
            instr.Write("INIT:IMM;*WAI; *ESR?");
            string ret = string.Empty;
            // Keep reading until a non-empty reply arrives, for at most 10 reads (each waits up to
            // the read timeout), so a silent or lost instrument ends in the negative status.
            int reads = 0;
            while ((ret.Length < 1 || ErrorCode < 0) && reads++ < 10)
            {
                instr.Read(ref ret);
            }
            return ErrorCode;
        }

        /// <summary>
        /// Setting FSQ Marker
        /// </summary>
        /// <param name="freq">Marker frequency, MHz</param>
        /// <returns>Return error code</returns>
        public virtual int SetMarker(double freq)
        {
            // The marker is switched on before being positioned, so the X setting applies to an
            // active marker.
            instr.Write("CALC:MARK1:STAT ON");
            return instr.Write("CALC:MARK1:X " + freq.ToString(CultureInfo.InvariantCulture) + "MHz");
        }

        /// <summary>
        /// GET FSQ Marker peak
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int GetMarker(out double y)
        {
            string ret = string.Empty;
            y = 0.0;
            // The loop assumes Average is at least 1. With zero, y becomes NaN from 0/0 and no
            // sweep runs.
            for (int i = 0; i < Average; i++)
            {
                TrigOnce();
                instr.Write("CALCulate:MARKer1:MAXimum");
                instr.Read("CALC:MARK:Y?", ref ret);
                if (ErrorCode < 0)
                    return ErrorCode;
                y = y + Convert.ToDouble(ret, CultureInfo.InvariantCulture);
            }
            y = y / Average;
            return ErrorCode;
        }
        public virtual double GetMarker()
        {
            string ret = string.Empty;
            double result = 0.0;
            TrigOnce();
            instr.Write("CALCulate:MARKer1:MAXimum");
            instr.Read("CALC:MARK:Y?", ref ret);
            if (ErrorCode < 0)
            {
                MessageBox.Show("Error", "FSU", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
            result = Convert.ToDouble(ret, CultureInfo.InvariantCulture);
            // Raise the reference level in 20 dB steps until the peak sits at or below it, so a
            // clipped reading is never kept. Each step sweeps again and re-reads the marker, and
            // there is no upper limit on how often it repeats.
            while (result > (double)refer)
            {
                // This changes the stored reference level, so the next call starts from the level
                // found here.
                refer += 20;
                SetRefer(refer);
                TrigOnce();
                instr.Write("CALCulate:MARKer1:MAXimum");
                instr.Read("CALC:MARK:Y?", ref ret);
                if (ErrorCode < 0)
                {
                    MessageBox.Show("Error", "FSU", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 0;
                }
                result = Convert.ToDouble(ret, CultureInfo.InvariantCulture);
            }
            // Once the peak is under the reference, lower it in 40 dB steps while it sits more
            // than 50 dB above the peak. A 40 dB step cannot push the reference below a peak that
            // was over 50 dB under it, so this loop never sends control back to the raise loop.
            // For example, with the reference at 20 and the peak at -45 the gap is 65, so the
            // reference drops to -20 and the gap becomes 25.
            while ((double)refer - result > 50)
            {
                refer -= 40;
                SetRefer(refer);
                TrigOnce();
                instr.Write("CALCulate:MARKer1:MAXimum");
                instr.Read("CALC:MARK:Y?", ref ret);
                if (ErrorCode < 0)
                {

                    MessageBox.Show("Error", "FSU", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 0;
                }
                result = Convert.ToDouble(ret, CultureInfo.InvariantCulture);
            }
            // After the level is settled, average over fresh sweeps. With Average of 1, the last
            // reading from the adjustment loops is the result.
            if (Average > 1)
            {
                result = 0.0;
                for (int i = 0; i < Average; i++)
                {
                    TrigOnce();
                    instr.Write("CALCulate:MARKer1:MAXimum");
                    instr.Read("CALC:MARK:Y?", ref ret);
                    if (ErrorCode < 0)
                    {
                        MessageBox.Show("Error", "FSU", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return 0;
                    }
                    result = result + Convert.ToDouble(ret, CultureInfo.InvariantCulture);
                }
            }
            // When Average is 1 this divides by one. Average of zero gives infinity or NaN,
            // because the division is in double and does not throw.
            result = result / Average;
            return result;
        }

        /// <summary>
        /// GET FSQ Marker function
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int GetMarkerFunction(out decimal y)
        {
            string ret = string.Empty;
            y = 0;
            for (int i = 0; i < Average; i++)
            {
                TrigOnce();
                // No peak search is issued here, so the value comes from the marker where it
                // already sits, with any marker function applied.
                instr.Read("CALC:MARK:Y?", ref ret);
                if (ErrorCode < 0)
                    return ErrorCode;
                // The reply is parsed as a float and then widened to decimal, so precision is
                // limited to the single-precision value.
                y = y + (decimal)Convert.ToSingle(ret, CultureInfo.InvariantCulture);
            }
            y = y / Average;
            return ErrorCode;
        }
        /// <summary>
        /// FSQ select Phase noise mode
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int ModePhaseNoise()
        {
            return instr.Write("INST:SEL PNOISE");
        }

        /// <summary>
        /// FSQ select Spectrum mode
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int ModeSpectrum()
        {
            return instr.Write("INST:SEL SA");
        }

        /// <summary>
        /// Disable marker Noise function
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int MarkerNormal()
        {
            return instr.Write("CALC:MARK:FUNC OFF");
        }

        /// <summary>
        /// Enable marker Noise function
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int MarkerNoise()
        {
            return instr.Write("CALC:MARK:FUNC NOIS");
        }

        /// <summary>
        /// GET FSQ Trace 32
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int GetTrace32(out decimal[] _data)
        {
            _data = null;
            // Byte order and 32-bit real format must be set before the data query, because the
            // binary block read next is decoded under these settings.
            if (instr.Write("FORMat:BORDer  SWAPped") < 0)
                return ErrorCode;
            if (instr.Write("FORMat:DATA  REAL,32") < 0)
                return ErrorCode;
            if (instr.Write("Trace:Data? Trace1") < 0)
                return ErrorCode;
            if (instr.GetEsaTrace32(ref _data) < 0)
                return ErrorCode;
            return 0;
        }
        /// <summary>
        /// GET FSQ Trace 32
        /// </summary>
        /// <returns>Return error code</returns>
        public virtual int GetTrace32(out decimal[] _data, decimal offset)
        {
            _data = null;
            if (instr.Write("FORMat:BORDer  SWAPped") < 0)
                return ErrorCode;
            if (instr.Write("FORMat:DATA  REAL,32") < 0)
                return ErrorCode;
            if (instr.Write("Trace:Data? Trace1") < 0)
                return ErrorCode;
            if (instr.GetEsaTrace32(ref _data, offset) < 0)
                return ErrorCode;
            // Reading the event status register after the block read clears any status left by the
            // transfer.
            ESR();
            return 0;
        }


        /// <summary>
        /// GET FSQ Image and save
        /// </summary>
        /// <param name="source">Image file on the instrument</param>
        /// <param name="stream">Image data</param>
        /// <returns>Return error code</returns>
        public int GetImage(string source, out Stream stream)
        {
            stream = null;
            if (instr.Write("MMEM:STOR:SCR '" + source + "'") < 0)
                return ErrorCode;
            // The screen must be fully stored before the file is requested. Write and ESR results
            // are added together, so a failure in either gives a negative sum.
            if (instr.Write("*wai") + ESR() < 0)
                return ErrorCode;
            if (instr.Write("MMEM:DATA? '" + source + "'") < 0)
                return ErrorCode;
            if (instr.GetImageStream(ref stream) < 0)
                return ErrorCode;
            // The image file is deleted from the instrument only after its data has been read.
            if (instr.Write("MMEM:DEL '" + source + "'") < 0)
                return ErrorCode;
            return ErrorCode;
        }

        #endregion
    }
}
