// Stands in for the contract of the MP1 framework, which the MP1 program hands in to its update plug-ins.
namespace ES3000ENT.Framework.InterfaceMP1
{
    public interface IUpdate
    {
        void Execute(string rootDirectory);
    }
}
