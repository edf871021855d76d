/*
 * Writes text produced by a buffered asynchronous operation to a file, either as a plain file or
 * as a single .sql entry in a zip archive when the ZipSupport feature and compression are on. The
 * file is opened lazily by the first non-empty buffer, unless a caller supplied its own TextWriter
 * through SetWriter. On finish, a writer the operation created is closed, Zip64 use is recorded
 * and the archive's inner stream is closed. The file is then deleted if the operation was
 * cancelled or failed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Data.Common;
using System.IO;
using System.Xml.Serialization;
using Devart.Common;
using Devart.DbForge;
using Devart.Shell;
using Devart.DbForge.UI;
using Devart.DbForge.XmlSerializers;
using Devart.Shell.Common.Utils;
using Devart.Shell.Common;
using System.Reflection;
using Devart.DbForge.Wizards;
using Devart.DbForge.Data.Interfaces;
using Devart.Shell.Common.AsyncOperation;
using Devart.DbForge.DbObjects;
using Devart.DbForge.SchemaExport;
using Ionic.Zip;
using Stream = System.IO.Stream;

namespace SchemaFileExport
{
	internal class SchemaFileWriteOperation : BufferAsyncOperation<char>
	{
		private string filePath;
		private Encoding encoding;
		private TextWriter writer;
		private CompressionInfo compressionInfo;
		private bool externalWriter;
		private bool cancelled;
		private bool usedZip64;

		public bool IsCancelled()
		{
			return cancelled;
		}

		public void SetCancelled(bool value)
		{
			cancelled = value;
		}

		public string GetFilePath()
		{
			return filePath;
		}

		public void SetFilePath(string value)
		{
			filePath = value;
		}

		public Encoding Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				encoding = value;
			}
		}

		public CompressionInfo GetCompressionInfo()
		{
			// Created lazily and only when ZipSupport is available; otherwise the result stays
			// null.
			if (compressionInfo == null && ServiceManager.Features.IsAvailable("ZipSupport"))
				compressionInfo = new CompressionInfo();
			return compressionInfo;
		}

		public void SetCompressionInfo(CompressionInfo value)
		{
			compressionInfo = value;
		}

		public bool GetUsedZip64()
		{
			return usedZip64;
		}

		private void SetUsedZip64(bool value)
		{
			usedZip64 = value;
		}

		public TextWriter GetWriter()
		{
			// Returns only a writer supplied through SetWriter, never one this operation created.
			if (!externalWriter)
				return null;
			return writer;
		}

		public void SetWriter(TextWriter value)
		{
			writer = value;
			// An external writer receives the output, but OnFinish doesn't close it.
			externalWriter = true;
		}

		protected override void DoCancel()
		{
			// The flag is set before the base cancel runs, so that DeleteIncompleteFile sees it on
			// finish.
			SetCancelled(true);
			base.DoCancel();
		}

		protected override void StartedAsync()
		{
			base.StartedAsync();
			EnsureDirectoryExists();
		}

		private void EnsureDirectoryExists()
		{
			string directory = Path.GetDirectoryName(GetFilePath());
			// A bare file name has no directory part, so nothing is created for it.
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
				Directory.CreateDirectory(directory);
		}

		protected override void OnFinish()
		{
			base.OnFinish();
			try
			{
				// The zip stream, if the writer wraps one, is captured before the writer is
				// closed.
				ZipOutputStream zipStream = writer is StreamWriter ? ((StreamWriter)writer).BaseStream as ZipOutputStream : null;
				try
				{
					if (writer != null && !externalWriter)
						writer.Close();
				}
				catch
				{
					// A failed close marks the operation cancelled, so the outer finally deletes
					// the partial file, and then the error propagates.
					SetCancelled(true);
					throw;
				}
				finally
				{
					if (zipStream != null)
					{
						// Zip64 use is read before the inner stream is closed.
						SetUsedZip64(zipStream.OutputUsedZip64);
						CloseOutputStream(zipStream);
					}
				}
			}
			finally
			{
				DeleteIncompleteFile();
			}
		}

		protected override bool ProcessBuffer(IList<char> buffer)
		{
			if (buffer.Count != 0)
			{
				if (writer == null)
					writer = CreateWriter();
				// The buffer is the CharList from CreateBuffer, so its raw array is written in one
				// call and the buffer is then emptied for reuse.
				writer.Write(((CharList)buffer).RawData, 0, buffer.Count);
				buffer.Clear();
			}
			return false;
		}

		protected override IList<char> CreateBuffer()
		{
			return new CharList(SchemaExport.MaxOutputBufferSize);
		}

		private StreamWriter CreateWriter()
		{
			Stream stream = null;
			if (ServiceManager.Features.IsAvailable("ZipSupport") && GetCompressionInfo().Compress)
			{
				ZipOutputStream zipStream = new ZipOutputStream(GetFilePath());
				zipStream.CompressionLevel = GetCompressionInfo().CompressionLevel;
				zipStream.ProvisionalAlternateEncoding = System.Text.Encoding.Default;
				zipStream.Comment = GetCompressionInfo().ArchiveComment;
				// Encryption is set only for a non-empty password; the field is non-null here
				// because GetCompressionInfo has just run with ZipSupport available.
				if (!string.IsNullOrEmpty(compressionInfo.Password))
				{
					zipStream.Encryption = compressionInfo.Encryption;
					zipStream.Password = compressionInfo.Password;
				}
				zipStream.PutNextEntry(GetEntryName(GetFilePath()));
				zipStream.EnableZip64 = Zip64Option.AsNecessary;
				stream = zipStream;
			}
			else
				stream = new FileStream(GetFilePath(), FileMode.Create);
			return new StreamWriter(stream, Encoding);
		}

		private static void CloseOutputStream(ZipOutputStream zipStream)
		{
			if (zipStream != null)
			{
				try
				{
					// The inner stream is reached through the non-public OutputStream property; if
					// it is missing or null, this is traced and nothing is closed.
					PropertyInfo property = typeof(ZipOutputStream).GetProperty("OutputStream", BindingFlags.Instance | BindingFlags.NonPublic);
					if (property != null)
					{
						Stream outputStream = property.GetValue(zipStream, null) as Stream;
						if (outputStream != null)
							outputStream.Close();
						else
							Tracer.WriteLine("\"OutputStream\" value is null");
					}
					else
						Tracer.WriteLine("No \"OutputStream\" property found");
				}
				catch (Exception ex)
				{
					// Errors are traced rather than thrown, so OnFinish still reaches
					// DeleteIncompleteFile.
					Tracer.WriteException(ex);
				}
			}
		}

		private void DeleteIncompleteFile()
		{
			try
			{
				// Output is removed only for a cancelled or failed operation, and delete errors
				// are traced.
				if (IsCancelled() || State == BufferAsyncOperationState.Failed)
				{
					if (File.Exists(GetFilePath()))
						File.Delete(GetFilePath());
				}
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
		}

		private static string GetEntryName(string path)
		{
			string directory;
			FileUtils.DecomposePath(path, out directory, out path);
			// A dot after the first character cuts off the extension, so "schema.dump" becomes
			// "schema.sql"; ".dump" keeps its leading dot and becomes ".dump.sql".
			int extensionIndex = path.LastIndexOf('.');
			if (extensionIndex > 0)
				path = path.Remove(extensionIndex);
			return path + ".sql";
		}
	}
}
