/*
 * Plain data class for one message, holding sender and receiver User objects, the text and a
 * DateTime stamp.
 */
using System;

namespace WebChat.Models
{
    public class Message
    {
        public int Id { get; set; }
        public User FromUser { get; set; }
        public User ToUser { get; set; }
        public string MessageContent { get; set; }
        public DateTime RecordTime { get; set; }
    }
}
