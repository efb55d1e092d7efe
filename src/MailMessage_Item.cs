/*
 * Carries one mail message's headers, body, flags and identifiers as a view-model item for listing
 * and display.
 */
using System;

namespace WhisperUI;
public class MailMessage_Item : bosxixi.Toolkit14.ViewModelBase
{
    public string Subject { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// Uses current culture and drops the year, so a message from 5 March at 14:30 shows as "Mar 05
    /// 14:30".
    /// </summary>
    public string DateDisplay => Date.ToString("MMM dd HH:mm");
    public string Body { get; set; }
    public bool HasAttachments { get; set; }
    public int MessageId { get; set; }
    public string Account { get; set; }
    public string FileName { get; set; }
    public bool Unread { get; set; }
}
