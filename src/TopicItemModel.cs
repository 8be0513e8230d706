/*
 * Holds one message topic for the topic list: subject, change time and its display text, author,
 * avatar, colour and participants.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;

namespace MimeTro.Core
{
    public class TopicItemModel
    {
        public int TopicID { get; set; }
        public string Subject { get; set; }
        public string Changed { get; set; }
        public DateTime ChangedOn { get; set; }
        public int AuthorID { get; set; }
        public string AvatarUri { get; set; }
        public Color ItemColour { get; set; }
        public List<UserModel> Participants { get; set; }
    }
}
