namespace Daldevel.Protocols
{
    public delegate FileExistsResponse FileExistEventHandler(object sender, string filename);
}
