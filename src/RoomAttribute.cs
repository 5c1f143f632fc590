/*
 * Holds a room type's name, colour and subscribed ids, and picks a readable label colour;
 * UserString pairs a key with a value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SpacePlanner
{
    public class RoomAttribute
    {
        public RoomAttribute(string roomName, Color roomColor)
        {
            AttributeName = roomName;
            AttributeColor = roomColor;
            SubscriberIdList = new List<Guid>();
        }
        public List<System.Guid> SubscriberIdList { get; set; }
        public string AttributeName { get; set; }
        public Color AttributeColor { get; set; }
        /// <summary>
        /// GetBrightness is HSL lightness from 0 to 1: navy (0,0,128) gives about 0.25 and gets
        /// white text, yellow (255,255,0) gives 0.5 and gets black.
        /// </summary>
        public Color LabelColor { get { if (AttributeColor.GetBrightness() <= 0.4) return Color.White; else return Color.Black; } }

    }

    public struct UserString
    {
        string Key { get; set; }
        string Value { get; set; }

        public UserString(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
