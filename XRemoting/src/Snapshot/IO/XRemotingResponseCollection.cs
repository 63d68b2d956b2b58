using System;
using System.Collections.Generic;
using System.Net;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace XRemoting.Snapshot.IO
{

    /// <summary>
    /// Implementa il parsing delle risposte del server e permette di ottenere
    /// una collezione di oggetti XRemotingResponse in maniera semplice
    /// </summary>
    internal class XRemotingResponseCollection : List<XRemotingResponse>
    {

        /// <summary>
        /// Separatore utilizzato per marcare a livello 3 le
        /// diverse porzioni di risposta del server
        /// </summary>
        private const string LEVEL3_SEPAERATOR = "|\r\n\r\n";


        /// <summary>
        /// Classe array delle stringhe marcata come readonly che
        /// viene utilizzata nello splitting delle risposte del server
        /// </summary>
        private static readonly string[] LEVEL3_SPLITTER = { LEVEL3_SEPAERATOR };

        
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="webResponse">Oggetto di risposta del server</param>
        public XRemotingResponseCollection(WebResponse webResponse)
        {
            string decodedResponse = string.Empty;

            // The deflate-len header marks a compressed reply and carries its inflated size in
            // bytes; without the header the body is read as plain text.
            if (webResponse.Headers["deflate-len"] != null)
                decodedResponse = InflateResponse(webResponse);
            else
            {
                System.IO.StreamReader responseReader = new System.IO.StreamReader(webResponse.GetResponseStream());
                decodedResponse = responseReader.ReadToEnd();
            }
            // Closing the response releases its connection for the next request.
            webResponse.Close();

            // Part 0, the text before the first separator, is always skipped, so the server parts
            // start at index 1. Empty parts are dropped, which moves the indexes the callers rely
            // on.
            string[] parts = decodedResponse.Split(LEVEL3_SPLITTER, StringSplitOptions.RemoveEmptyEntries);
 
            for (int i = 1; i < parts.Length; i++)
                Add(new XRemotingResponse(parts[i]));
        }


        /// <summary>
        /// Inflate risposta webrequest allocatata su un byte array in un nuovo byte array
        /// </summary>
        private static string InflateResponse(WebResponse response)
        {

            System.IO.MemoryStream binaryContent = new System.IO.MemoryStream();
            byte[] readBuffer = new byte[1024];
            int bytesRead = response.GetResponseStream().Read(readBuffer, 0, readBuffer.Length);

            while (bytesRead > 0)
            {
                binaryContent.Write(readBuffer, 0, bytesRead);
                bytesRead = response.GetResponseStream().Read(readBuffer, 0, readBuffer.Length);
            }

            // Calcolo l'array di byte
            byte[] allocatedBinaryContent = binaryContent.ToArray();

            // Ricavo la dimensione attesa dal risultato
            int dimensionOfInflatedResponse = int.Parse(response.Headers["deflate-len"]);
            // A negative size is rejected. A size of zero gives an empty string, because the
            // inflate loop never runs.
            if (dimensionOfInflatedResponse < 0)
                throw new ApplicationException("Malformed server response");

            // Estraggo
            System.IO.MemoryStream inflatedContent = new System.IO.MemoryStream();
            byte[] inflateBuffer = new byte[readBuffer.Length];

            // Preparo l'inflater con il contenuto compresso
            Inflater m_Inflater = new Inflater();
            m_Inflater.SetInput(allocatedBinaryContent);

            // Inflate the response into the inflated output stream, up to the expected size
            while (inflatedContent.Length < dimensionOfInflatedResponse && !m_Inflater.IsFinished)
            {
                // Each call is capped to the bytes still expected, so the output never exceeds
                // deflate-len. For example, with 2500 expected the calls ask for 1024, 1024 and
                // then 452.
                int toInflate = (int)Math.Min(inflateBuffer.Length, dimensionOfInflatedResponse - inflatedContent.Length);
                int inflatedBytes = m_Inflater.Inflate(inflateBuffer, 0, toInflate);

                // If 0 then probably there was an "end of archive" and no more input is available
                if (inflatedBytes == 0)
                    break;

                inflatedContent.Write(inflateBuffer, 0, inflatedBytes);
            }

            // Estraggo la risposta testuale
            System.Text.Encoding enc = System.Text.Encoding.UTF8;
            // Decoded as UTF-8, like the uncompressed reply read by StreamReader.
            return enc.GetString(inflatedContent.ToArray());
        }
    }
}
