/*
 * Internal contract for an outgoing email with recipients, attachments, SMTP settings and logs;
 * Send returns success.
 */
namespace Selmelio.Core;

internal interface iEmail
{
    String Subject { get; set; }
    String Body { get; set; }
    String FromAddress { get; set; }
    String FromName { get; set; }

    Boolean AddAttachment(String url);

    Boolean Send();

    #region MailMerge

    void AddRecipient(String email);

    List<String> Attachments { get; set; }

    List<String> Recipients { get; set; }

    #endregion

    #region SMTP

    String SmtpHost { get; set; }
    Int32 SmtpPort { get; set; }

    Boolean SmtpSSL { get; set; }

    String SmtpUsername { get; set; }

    /// <summary>
    /// The SMTP password is write-only: it can be set but not read back through this contract.
    /// </summary>
    String SmtpPassword { set; }

    String SmtpAuthType { get; set; }

    #endregion

    #region Logs

    DICT Logs { get; }

    #endregion
}
