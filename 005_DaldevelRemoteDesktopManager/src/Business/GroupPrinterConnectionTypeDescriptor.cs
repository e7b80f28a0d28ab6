/*
 * Printer group type: a computer-group descriptor whose variables use the printer macro-tag mode
 * with the COMPUTER prefix, the same prefix the server and workstation group types use.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class GroupPrinterConnectionTypeDescriptor : GroupComputerConnectionTypeDescriptor
{
    public GroupPrinterConnectionTypeDescriptor()
        : base(BusinessResources.GroupConnectionType_Printer, GroupConnectionType.Printer, SvgNames.Printer)
    {
    }

    public override VariableMode VariableMode => VariableMode.PrinterMacroTag;

    public override string VariablePrefix => "COMPUTER";
}
