using System;
using System.Collections.Generic;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public class MsmqTarget : BaseTarget
    {
        private readonly System.Text.Encoding _encoding;

        public MsmqTarget()
        {
            Name = "MsmqTarget";
            _encoding = System.Text.Encoding.UTF8;            
        }

        /// <summary>
        /// Full path to Queue using Format Name syntax. Example: "FormatName:DIRECT=OS:FullPathName1"
        /// </summary>
        public string Queue { get; set; }

        /// <summary>
        /// Label of the message
        /// </summary>
        public string MessageLabel { get; set; }

        /// <summary>
        /// If true and the queue is missing we will create the queue with the default settings
        /// </summary>
        public bool CreateNewQueue { get; set; }

        /// <summary>
        /// Message importance
        /// </summary>
        public System.Messaging.MessagePriority Priority { get; set; }

        /// <summary>
        /// Prepare the log message for sending to the MSMQ queue.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private System.Messaging.Message PrepareMessage(LogEntry entry)
        {
            // Recoverable asks for the message to be stored durably, so it can survive a restart
            // of the queue service.
            var message = new System.Messaging.Message
            {
                Label = MessageLabel,
                Recoverable = true,
                Priority = Priority
            };

            //Serialize the string
            var bytes = _encoding.GetBytes(FormatMessage(entry));

            //Write the string to the message stream
            message.BodyStream.Write(bytes, 0, bytes.Length);

            return message;
        }

        /// <summary>
        /// Create the queue if it doesn't exist and creation is enabled
        /// </summary>
        private void CreateQueue()
        {
            // Creation happens only when the queue is missing and CreateNewQueue is true;
            // otherwise a missing queue is left for the send to deal with.
            bool found = Queue.StartsWith("FormatName:", StringComparison.OrdinalIgnoreCase)
                || System.Messaging.MessageQueue.Exists(Queue);
            if(!found && CreateNewQueue)
            {
                System.Messaging.MessageQueue.Create(Queue);
            }
        }

        public override bool LogMessage(LogEntry entry)
        {
            // The existence check runs on every entry, before the queue is opened for sending.
            CreateQueue();

            using (var messageQueue = new System.Messaging.MessageQueue(Queue))
            {
                var msg = PrepareMessage(entry);

                if (msg != null)
                {
                    messageQueue.Send(msg);
                }
            }

            return true;
        }

        public override void ClearLog()
        {
            base.ClearLog();

            var messageQueue = new System.Messaging.MessageQueue(Queue);
            // Purge removes every message in the queue, including ones not sent by this target.
            messageQueue.Purge();
        }
    }
}
