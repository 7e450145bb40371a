/*
 * Carries a mail body, subject and list of attachment file paths to event handlers. The list is
 * never null, because an empty one is used when no paths are given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jam.Forms
{
  public class MailEventArgs : EventArgs
  {
    private readonly string _mMailBody;

    private readonly string _mMailSubject;

    [SuppressMessage( "Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily" )]
    private readonly List<string> _mAttachmentFilePathStrings = new List<string>();

    public MailEventArgs( string mailBody, string mailSubject, List<string> pAttachmentFilePaths = null )
    {
      _mMailBody = mailBody;
      _mMailSubject = mailSubject;

      if ( pAttachmentFilePaths != null )
      {
        // The caller's list is kept by reference, so later changes made by either side show up in
        // AttachmentFilePaths.
        _mAttachmentFilePathStrings = pAttachmentFilePaths;
      }
    }

    public string Body => _mMailBody;

    public string Subject => _mMailSubject;

    public List<string> AttachmentFilePaths => _mAttachmentFilePathStrings;
  }
}
