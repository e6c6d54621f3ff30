/*
 * Downloads one URL to a local file over HTTP, in slices. The constructor opens the request right
 * away and blocks on the response. After that, the owner calls Update repeatedly, and each call
 * copies up to about a megabyte into the file. m_complete becomes true both when the download
 * finishes and when it fails, and a failed download deletes the partial file, so callers can't
 * tell the two apart from that flag alone.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;

using System.Xml.Serialization;

using UnityEngine;






// class resposible for downloading files from web

public class FileDownloader
{
    FileStream fs = null;
    Stream ns;
    HttpWebRequest request;
    /// <summary>
    /// totalFileLength holds the response's Content-Length, and totalRead counts the bytes seen so
    /// far. Together they give the progress string and the percentage.
    /// </summary>
    long totalFileLength;
    long totalRead;
    DateTime startTime;
   
    internal bool m_complete = false;
	string m_strURL;
	string m_strFilename;
    internal DateTime m_filedate;
	
	/// <summary>
	/// filedate is only an initial value. It is overwritten with the server's Last-Modified date
	/// once the response arrives.
	/// </summary>
	internal FileDownloader(string strUrl, string strFileName ,DateTime filedate)
	{
        startTime = DateTime.Now;
		m_strFilename=strFileName;
		m_strURL=strUrl;
        m_filedate = filedate;

        DownloadFile();
	}

    internal string getProgressStr()
    {
        // Both values use integer division, so the result truncates to whole megabytes. For
        // example, 5,500,000 of 12,000,000 bytes shows as "5/11 mb".
        return (totalRead / 1024 / 1024).ToString("F0") + "/" + (totalFileLength / 1024 / 1024).ToString("F0") + " mb";
    }

    internal void DownloadFile()
    {
        CUtilities.logDebug("saving to " + m_strFilename);
        try
        {
            CUtilities.logDebug("downloading from " + m_strURL);
            request = (HttpWebRequest)HttpWebRequest.Create(m_strURL);
            totalFileLength = request.GetResponse().ContentLength;
            CUtilities.logDebug("filesize=" + totalFileLength.ToString());
            for (int a = 0; a < request.GetResponse().Headers.Count; a++)
            {
                string[] keys = request.GetResponse().Headers.GetValues(a);
                string header = "";
                for (int j = 0; j < keys.Length; j++)
                {
                    header = header + ",`" + keys[j] + "`";
                }
                if (header.Length > 0)
                    header = header.Substring(1);
            }
            // A missing Last-Modified header makes DateTime.Parse throw. The catch below then ends
            // the download as complete with no file.
            string strDate = request.GetResponse().Headers.Get("Last-Modified");

            CUtilities.logDebug("mod date=" + strDate);
            DateTime date = DateTime.Parse(strDate);

            if (File.Exists(m_strFilename))
            {
                File.Delete(m_strFilename);
            }
            else
            {
                CUtilities.logDebug("file doesn't exist");
            }

            m_filedate = date;

            long existLen = 0;

            if (File.Exists(m_strFilename))
            {
                fs = File.OpenWrite(m_strFilename);  //use this to try and continue file
                existLen = fs.Length;
                if (existLen < totalFileLength)
                {
                    totalRead = existLen;
                    fs.Seek(existLen, SeekOrigin.Current); //set the stream to the end (append)
                }
                else
                {
                    m_complete = true;
                    fs.Close();
                    return;
                }
            }
            else
            {
                fs = new FileStream(m_strFilename, FileMode.Create);
                existLen = 0;
            }


            if (existLen > 0)
            {
                request.AddRange((int)existLen);
            }

            // The stream is kept open across Update calls, and Update reads from it until it
            // returns 0.
            ns = request.GetResponse().GetResponseStream();
        }
        catch (Exception ex)
        {
            // Any failure here closes and deletes whatever file was opened and marks the download
            // complete, so the owner moves on.
            if (fs != null)
            {
                fs.Close();
                File.Delete(m_strFilename);
            }
            fs = null;
            m_complete = true;
            CUtilities.logDebug("Error occured during downloading" + ex.Message);
            Console.Write(ex.StackTrace);
        }

    }

    internal void Update()
    {
        if (!m_complete)
        {
            if (fs != null)
            {
                try
                {
                    // Reads 16 KB chunks, and total caps one call at roughly 1 MB (1048576 bytes)
                    // so a single call doesn't stall the caller.
                    int max = 16384;
                    int total = 0;
                    byte[] b = new byte[max];
                    int a = 0;

                    //if we need to break this up, just do this inside this function
                    a = ns.Read(b, 0, max);
                    while (a > 0 && total <= 1048576)
                    {
                        fs.Write(b, 0, a);
                        a = ns.Read(b, 0, max);
                        total += a;
                        totalRead += a;
                    }


            // A read of 0 means the server has sent everything. Both streams are then closed and
            // the download is marked complete.
            if (a == 0)
            {
                fs.Close(); //cleanup
                ns.Close();
                fs = null;
                ns = null;
                m_complete = true;
            }
            else
            {
                    // The chunk read just before the loop stopped hasn't been written yet, so it
                    // is written here. The percentage is published through CUtilities as an
                    // integer from 0 to 100.
                    fs.Write(b, 0, a);
                    double percent = (float)totalRead / (float)totalFileLength;
                    CUtilities.downloadPercentage = (int)(percent * 100d);
            }
                }
                catch (Exception)
                {
                // A read or write error drops the partly written file and ends this download as
                // complete.
                fs.Close(); //cleanup
                fs = null;
                if (ns != null)
                    ns.Close();
                ns = null;
                File.Delete(m_strFilename);
                m_complete = true;
                }
            }
        }
    }

}
