/*
 * Streams a local file to receivers over the given network stream as a file-copy task. execute
 * checks that the file name and both directories are set, records the file's length, and flushes
 * the task's XML through FlushXml. It then copies the file in BufferLength chunks through a
 * buffered wrapper of the same stream. For a FileCopy task in multicast mode, it first registers
 * handleMcastProgressCB so that send progress updates the task's CopyFileProgressCount and its UI
 * row. When WaitForReply is set, XMLStreamParser reads the reply back from the same stream.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using com.cyvilix.common;
using com.cyvilix.reliable;

namespace com.cyvilix.admin.common
{
    public class CopyFileTask : Task
    {
        /// <summary>
        /// Buffered wrapper over the network stream, created anew on each execute call and flushed
        /// once after the whole file is written.
        /// </summary>
        private BufferedStream _outputBufStream;

        public CopyFileTask(String id,
                            String name,
                            String mode,
                            ArrayList receivers,
                            bool save)
            : base(id, name, mode, receivers, save)
        {
        }

        public CopyFileTask(TaskRecord r, bool save)
            : base(r, save)
        {
        }

        /// <summary>
        /// Invoked by the multicast socket with the task given at registration as ar.State; a
        /// reported count of 11 is stored as 10.
        /// </summary>
        private void handleMcastProgressCB(IAsyncProgressResult ar)
        {
            int count = ar.Count;
            count = (count == 11) ? 10 : count;
            Task t = (Task)ar.State;
            t.CopyFileProgressCount = count;
            // immediately refresh this task in the UI
            GUILog.refreshTaskReport(t.TaskID);
        }

        public override void execute(Stream networkStream)
        {
            if (CopyFileName == null || CopyFileName == String.Empty ||
                CopyFileRemoteDir == null || CopyFileRemoteDir == String.Empty ||
                CopyFileLocalDir == null || CopyFileLocalDir == String.Empty)
            {
                throw new CyvilixException("Cyvilix ErrorCode CFT1001: One of CopyFileName or CopyFileRemoteDir or CopyFileLocalDir is empty");
            }
            try
            {
                String filepath = CopyFileLocalDir + Path.DirectorySeparatorChar + CopyFileName;
                FileInfo f = new FileInfo(filepath);
                CopyFileSize = f.Length;
                Log.Message("Copy file size for " + filepath + " is " + CopyFileSize);
                // The task's XML goes out before any file bytes, so the receiver reads the
                // description ahead of the data.
                FlushXml(networkStream);
                if (this.TaskName == "FileCopy") {
                    if (this.SendMode == "multicast") {
                        // The interval is the number of MTU-sized packets in one tenth of the
                        // file, truncated by integer division, so a file smaller than ten MTUs
                        // gives 0.
                        AdminClient._mcastSocket.RegisterProgressCB(
                            new AsyncProgressCB(this.handleMcastProgressCB),
                            this,
                            (UInt16)(CopyFileSize / 10 / CyvilixConstants.MulticastMTU));
                    }
                }
                _outputBufStream = new BufferedStream(networkStream, CyvilixConstants.BufferLength);
                using (FileStream iFileStream = File.OpenRead(filepath))
                using (BufferedStream bStream = new BufferedStream(iFileStream, CyvilixConstants.BufferLength))
                {
                    Byte[] theBuffer = new Byte[CyvilixConstants.BufferLength];
                    int bytesRead;
                    while ((bytesRead = bStream.Read(theBuffer, 0, CyvilixConstants.BufferLength)) > 0)
                    {
                        _outputBufStream.Write(theBuffer, 0, bytesRead);
                    }
                }
                // Without this flush, bytes still held in the buffer would not reach the network
                // before the reply is awaited.
                _outputBufStream.Flush();
            }
            catch (Exception e)
            {
                throw e;
            }
            // When no reply is expected, the method ends as soon as the data has been sent.
            if (!WaitForReply) return;

            try
            {
                // The parser reads the reply from the same stream the file was written to, with
                // this task as its handler.
                XMLStreamParser p = new XMLStreamParser(networkStream, this);
                p.Start();
            }
            catch (Exception e)
            {
                Log.Error("Cyvilix ErrorCode INFT1002", e);
                throw e;
            }
        }
    }
}
