namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PronounceableCaseMode
    {
        AllMixedCaseNumbersAndSymbols
    }
}
