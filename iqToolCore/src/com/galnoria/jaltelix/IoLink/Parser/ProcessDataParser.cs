/*
 * Reassembles whole process-data images in interleave mode, where each PD message carries two
 * bytes at offset addressCtrl. One buffer per direction is sized from the direct page's operating
 * lengths. When the direction flips, the buffer gathered for the other direction is attached to
 * the last message before the flip and replaced by a zero-filled one.
 */
using System.Collections.Generic;
using com.galnoria.jaltelix.IoLink.Model;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    class ProcessDataParser
    {
        private DirectPage dirPage;

        private TraceMessage prevMessage;
        private List<byte> pdOutBuf = new List<byte>();
        private List<byte> pdInBuf = new List<byte>();

        public ProcessDataParser(DirectPage dirPage)
        {
            this.dirPage = dirPage;
        }

        public void ProcessMessage(TraceMessage message)
        {
            if (message.ch != MessageChannel.PD) return;
            // False on the first PD message; prevMessage tracks PD messages only, since all others
            // return above.
            bool dirChanged = prevMessage != null && (prevMessage.dir != message.dir);

            // Additional logic for interleave PD
            if (message.dir == MessageDirection.Write)
            {
                if (dirChanged && dirPage.PDInLenOper > 0)
                {
                    // The PD In image gathered over the preceding reads goes to the last read
                    // message.
                    prevMessage.PDInInterleave = pdInBuf;
                    pdInBuf = new List<byte>(new byte[dirPage.PDInLenOper]);
                }

                if (message.PDOut != null)
                {
                    if (dirPage.PDOutLenOper > 0)
                    {
                        // Sized on first use because PDOutLenOper can still be -1 when this parser
                        // is built.
                        if (pdOutBuf.Count == 0) pdOutBuf = new List<byte>(new byte[dirPage.PDOutLenOper]);
                        // With PDOutLenOper 3, address 2 stores PDOut[0] at index 2 and drops
                        // PDOut[1], while address 3 stores nothing and logs an error.
                        if (message.addressCtrl >= dirPage.PDOutLenOper)
                        {
                            message.Errors.Add("PD Out address in interleave mode is out of range (check PD Out length)");
                        }
                        else
                            pdOutBuf[message.addressCtrl] = message.PDOut[0];
                        if (message.addressCtrl + 1 < dirPage.PDOutLenOper)
                        {
                            pdOutBuf[(message.addressCtrl + 1)] = message.PDOut[1];
                        }
                    }
                }

            }
            else // Direction = read
            {
                if (dirChanged && dirPage.PDOutLenOper > 0)
                {
                    // Mirror of the write branch: the PD Out image goes to the last write message.
                    prevMessage.PDOutInterleave = pdOutBuf;
                    pdOutBuf = new List<byte>(new byte[dirPage.PDOutLenOper]);
                }

                if (message.PDIn != null)
                {
                    if (dirPage.PDInLenOper > 0)
                    {
                        if (pdInBuf.Count == 0) pdInBuf = new List<byte>(new byte[dirPage.PDInLenOper]);
                        if (message.addressCtrl >= dirPage.PDInLenOper)
                        {
                            message.Errors.Add("PD In address in interleave mode is out of range (check PD In length)");
                        }
                        else
                            pdInBuf[message.addressCtrl] = message.PDIn[0];
                        if (message.addressCtrl + 1 < dirPage.PDInLenOper)
                        {
                            pdInBuf[(message.addressCtrl + 1)] = message.PDIn[1];
                        }
                    }
                }
            }

            prevMessage = message;
        }
    }
}
