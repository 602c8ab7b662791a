/*
 * These extension methods write a 200 OK response body to an HttpListenerResponse from a string, a
 * byte array or a file, setting Content-Length before writing. None of them closes the response or
 * its output stream, so that is left to the caller.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Text;

public static class ResponseExtension {
	public static void WriteString(this HttpListenerResponse response, string input, string type = "text/plain") {
		response.StatusCode = (int)HttpStatusCode.OK;
		response.StatusDescription = "OK";

		// A null or empty string still sets status 200, but writes no body and sets no length or
		// content type.
		if (!String.IsNullOrEmpty(input)) {
			byte[] buffer = Encoding.UTF8.GetBytes(input);
			response.ContentLength64 = buffer.Length;
			response.ContentType = type;
			response.OutputStream.Write(buffer, 0, buffer.Length);
		}
	}

	/// <summary>
	/// No content type is set here, so the listener's default applies unless the caller sets one.
	/// </summary>
	public static void WriteBytes(this HttpListenerResponse response, byte[] bytes) {
		response.StatusCode = (int)HttpStatusCode.OK;
		response.StatusDescription = "OK";
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes, 0, bytes.Length);
	}

	public static void WriteFile(this HttpListenerResponse response, string path, string type = "application/octet-stream", bool download = false) {
		using (FileStream sourceStream = File.OpenRead(path)) {
			response.StatusCode = (int)HttpStatusCode.OK;
			response.StatusDescription = "OK";
			response.ContentLength64 = sourceStream.Length;
			response.ContentType = type;

			if (download) {
				response.AddHeader("Content-disposition", String.Format("attachment; filename={0}", Path.GetFileName(path)));
			}
			
			// 2 << 15 is 65536, so the file is streamed in 64 KiB chunks instead of being loaded
			// whole.
			byte[] buffer = new byte[2 << 15]; // 64k
			int bytesRead;

			while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0) {
				// Sleep(0) gives up the rest of the time slice between chunks, letting other
				// threads run during long transfers.
				Thread.Sleep(0);
				response.OutputStream.Write(buffer, 0, bytesRead);
			}
		}
	}
}
