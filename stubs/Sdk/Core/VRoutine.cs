// Stand-in: a RAPID routine of the virtual controller (kind, scope and rows in its module).
namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>A PROC, FUNC or TRAP with its rows.</summary>
    internal sealed class VRoutine
    {
        private readonly VModule _module;
        private string _name;
        private string _kind;
        private bool _isLocal;
        private int _startRow;
        private int _endRow;

        internal VRoutine(VModule module)
        {
            _module = module;
        }

        internal VModule Module { get { return _module; } }
        internal string Name { get { return _name; } }
        /// <summary>"PROC", "FUNC" or "TRAP".</summary>
        internal string Kind { get { return _kind; } }
        internal bool IsLocal { get { return _isLocal; } }
        internal int StartRow { get { return _startRow; } }
        internal int EndRow { get { return _endRow; } }

        /// <summary>Sets what the module's parser read from the text.</summary>
        internal void Update(string name, string kind, bool isLocal, int startRow, int endRow)
        {
            _name = name;
            _kind = kind;
            _isLocal = isLocal;
            _startRow = startRow;
            _endRow = endRow;
        }
    }
}
