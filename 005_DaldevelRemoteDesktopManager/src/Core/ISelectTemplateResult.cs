/*
 * Result of a template dialog: dialog result, one TemplateId string, an array of Guid ids and a
 * credential-reuse flag.
 */
namespace Core
{
    using System;
    using System.Windows.Forms;

    public interface ISelectTemplateResult
    {
        DialogResult Result { get; }

        string TemplateId { get; }

        Guid[] TemplateIds { get; }

        bool UseCredentialsFromTemplate { get; }
    }
}
