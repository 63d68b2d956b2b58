/*
 * Models one push message: a header of type, content mode, content type and service id, then a
 * content payload. ToByteArray writes the wire frame and CreateFromBuffer reads one back, moving
 * the caller's offset forward. GetContent turns the payload into a Hashtable of tag/value pairs
 * and SetContent rebuilds it from one. EncryptContent and DecryptContent replace the payload in
 * place, so they must come in the right order relative to GetContent and SetContent.
 */
using System;
using System.Collections;
using System.Text;


using XRemoting;
using XRemoting.Commons;
using XRemoting.Data;

namespace XRemoting.Push
{
    public class PushMessage
    {
        /// <summary>
        /// Written as the last byte of each frame; CreateFromBuffer counts this byte in the length
        /// but does not check its value.
        /// </summary>
        private const byte EXT = 10;
        private const char CONTENT_FIELD_SEPARATOR = ';';
        private const char CONTENT_TAG_VALUE_SPERARTOR = '=';
        /// <summary>
        /// A payload piece with no '=' is stored under this key, and SetContent writes its value
        /// first.
        /// </summary>
        internal const string KEY_FIELD_VALUE_COLLECTION = "[KEY]";
        // A single-byte code page, so that crypted bytes carried as text come through unchanged.
        internal static readonly Encoding CONTENT_ENCODING = Encoding.GetEncoding(1252);

        private SupportedMessageTypes messageType;
        private SupportedMessagesContentModes contentMode;
        private SupportedMessagesContentTypes contentType;
        private int serviceID;
        private byte[] content;

        internal PushMessage(SupportedMessageTypes messageTypeParam, SupportedMessagesContentModes contentModeParam, SupportedMessagesContentTypes contentTypeParam, int serviceIDParam, byte[] contentParam)
        {
            this.messageType = messageTypeParam;
            this.contentMode = contentModeParam;
            this.contentType = contentTypeParam;
            this.serviceID = serviceIDParam;
            this.content = contentParam;
        }

        internal PushMessage(SupportedMessageTypes messageTypeParam, SupportedMessagesContentModes contentModeParam, SupportedMessagesContentTypes contentTypeParam, int serviceIDParam)
            : this(messageTypeParam, contentModeParam, contentTypeParam, serviceIDParam, new byte[0])
        {
        }

        private PushMessage()
        {
        }

        internal SupportedMessageTypes MessageType
        {
            get
            {
                return messageType;
            }
        }

        internal SupportedMessagesContentModes ContentMode
        {
            get
            {
                return contentMode;
            }
        }

        internal SupportedMessagesContentTypes ContentType
        {
            get
            {
                return contentType;
            }
        }

        internal int ServiceID
        {
            get
            {
                return serviceID;
            }
        }

        internal byte[] Content
        {
            get
            {
                return content;
            }
        }

        internal byte[] ToByteArray()
        {
            // The frame is 6 header bytes, then the payload, then the EXT byte, so it is 7 bytes
            // longer than the content.
            byte[] buffer = new byte[Content.Length + 7];
            buffer[0] = (byte)messageType;
            buffer[1] = (byte)contentMode;
            buffer[2] = (byte)contentType;
            // The cast keeps only the low 8 bits of serviceID.
            buffer[3] = (byte)serviceID;
            // The payload length takes two bytes, high byte first: 300 bytes gives 1 and 44.
            buffer[4] = (byte)(Content.Length / 256);
            buffer[5] = (byte)(Content.Length % 256);
            Buffer.BlockCopy(Content, 0, buffer, 6, Content.Length);
            buffer[buffer.Length - 1] = EXT;

            return buffer;
        }

        internal Hashtable GetContent()
        {
            Hashtable parameters = new Hashtable();

            string contentText = CONTENT_ENCODING.GetString(Content);
            // A payload such as "ABC;bid=1.5;ask=2" gives [KEY]="ABC", BID="1.5", ASK="2". An
            // empty payload gives a single empty piece, which is stored as an empty [KEY].
            string[] contentFildes = contentText.Split(CONTENT_FIELD_SEPARATOR);
            int startIndex = 0;
            // Only the first piece can be the key value, and only when it has no '='.
            if (contentFildes[0].IndexOf(CONTENT_TAG_VALUE_SPERARTOR) == -1)
            {
                parameters.Add(KEY_FIELD_VALUE_COLLECTION, contentFildes[0]);
                startIndex++;
            }

            for (int fieldIndex = startIndex; fieldIndex < contentFildes.Length; fieldIndex++)
            {
                int indexOfTagValueSeparator = contentFildes[fieldIndex].IndexOf(CONTENT_TAG_VALUE_SPERARTOR);
                // Later pieces with no '=' are dropped without an error.
                if (indexOfTagValueSeparator != -1)
                {
                    string tag = contentFildes[fieldIndex].Substring(0, indexOfTagValueSeparator);
                    // The value runs from the first '=' to the end of the piece, so the value
                    // itself may contain '='.
                    string value = contentFildes[fieldIndex].Substring(indexOfTagValueSeparator + 1);
                    // Tags are upper-cased, and a repeated tag makes Hashtable.Add throw
                    // ArgumentException.
                    parameters.Add(tag.ToUpper(), value);
                }

            }

            return parameters;
        }

        internal void SetContent(Hashtable parameters)
        {
            StringBuilder contentText = new StringBuilder();

            if (parameters.ContainsKey(KEY_FIELD_VALUE_COLLECTION))
            {
                contentText.Append(parameters[KEY_FIELD_VALUE_COLLECTION]);
            }

            // Hashtable does not set an enumeration order, so the order of the tags in the output
            // is not fixed. Tags are written exactly as given, with no upper-casing.
            foreach (string tag in parameters.Keys)
            {
                if (tag != KEY_FIELD_VALUE_COLLECTION)
                {
                    // A separator is added only once text already exists, so the output never
                    // begins with ';'.
                    if (contentText.Length > 0)
                    {
                        contentText.Append(CONTENT_FIELD_SEPARATOR);
                    }
                    contentText.Append(tag).Append(CONTENT_TAG_VALUE_SPERARTOR).Append(parameters[tag]);
                }
            }

            content = CONTENT_ENCODING.GetBytes(contentText.ToString());
        }

        internal void EncryptContent(RC4 cryptor)
        {
            content = cryptor.Encrypt(Content);
        }

        internal void DecryptContent(RC4 cryptor)
        {
            content = cryptor.Decrypt(Content);
        }

        /// <summary>
        /// Returns null and leaves offset unchanged when the buffer does not yet hold a whole
        /// frame. Otherwise offset moves past the frame, so calling again reads the next frame from
        /// the same buffer.
        /// </summary>
        public static PushMessage CreateFromBuffer(byte[] buffer, ref int offset)
        {
            try
            {
                PushMessage messageInfo = null;
                // Checks that the 7 bytes of header and trailer fit before reading the two length
                // bytes.
                if (offset + 7 <= buffer.Length)
                {
                    int lenght = buffer[offset + 4] * 256 + buffer[offset + 5];
                    // Example: offset 0, length bytes 0 and 10, buffer length 20. The frame needs
                    // 17 bytes, so it is read, and offset becomes 17.
                    if (offset + lenght + 7 <= buffer.Length)
                    {
                        messageInfo = new PushMessage();
                        messageInfo.messageType = (SupportedMessageTypes)buffer[offset];
                        messageInfo.contentMode = (SupportedMessagesContentModes)buffer[offset + 1];
                        messageInfo.contentType = (SupportedMessagesContentTypes)buffer[offset + 2];
                        messageInfo.serviceID = buffer[offset + 3];
                        messageInfo.content = new byte[lenght];
                        Buffer.BlockCopy(buffer, offset + 6, messageInfo.Content, 0, lenght);
                        offset = offset + lenght + 7;
                    }
                }
                return messageInfo;
            }
            catch (Exception exc)
            {
                // Any error, such as an offset outside the buffer, is wrapped so callers see a
                // single exception type.
                throw new ApplicationException("Byte buffer processing error.", exc);
            }
        }
    }
}
