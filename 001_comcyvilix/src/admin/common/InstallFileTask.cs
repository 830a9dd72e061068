/*
 * Sends the file at InstallFilePath to receivers over the given network stream as an install task.
 * execute requires InstallFileName and InstallFilePath to be non-empty and stores the file's
 * length in CopyFileSize. It flushes the task's XML first, then copies the file bytes in
 * BufferLength chunks through a buffered wrapper of the stream. Unlike the copy task, it uses the
 * path as given, with no directory joined and no progress callback. If WaitForReply is set,
 * XMLStreamParser then reads the reply off the same stream.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using com.cyvilix.reliable;
using com.cyvilix.common;

namespace com.cyvilix.admin.common
{
    public class InstallFileTask : Task
    {
        private BufferedStream _outputBufStream;

        public InstallFileTask(String id,
                               String name,
                               String mode,
                               ArrayList receivers,
                               bool save)
            : base(id, name, mode, receivers, save)
        {
        }

        public InstallFileTask(TaskRecord r, bool save)
            : base(r, save)
        {
        }

        public override void execute(Stream networkStream)
        {
            // InstallFileName is checked here, but only InstallFilePath is opened below.
            if (InstallFileName == null || InstallFileName == String.Empty ||
                InstallFilePath == null || InstallFilePath == String.Empty)
            {
                throw new CyvilixException("Cyvilix ErrorCode INFT1001: One of InstallFileName or InstallFilePath is empty");
            }
            try
            {
                String filepath = InstallFilePath;
                FileInfo f = new FileInfo(filepath);
                // The length goes into CopyFileSize, the same field the copy task fills, and is
                // logged before any data is sent.
                CopyFileSize = f.Length;

                Log.Message("Copy file size for " + filepath + " is " + CopyFileSize);
                FlushXml(networkStream);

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
                // Pushes the last partial buffer onto the network before any reply is read.
                _outputBufStream.Flush();
            }
            catch (Exception e)
            {
                throw e;
            }
            if (!WaitForReply) return;

            try
            {
                XMLStreamParser p = new XMLStreamParser(networkStream, this);
                p.Start();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
