using System.IO;

namespace TorleTor
{
    /// <summary>
    /// The memory card's records file: each call of GetRecord returns its next record (one line),
    /// and null past the last.
    /// </summary>
    public class MMC
    {
        private string _fileName;
        private string[] _records;
        private int _index;

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                _records = null;
            }
        }

        public virtual string GetRecord()
        {
            if (_records == null)
            {
                _records = File.ReadAllLines(_fileName);
                _index = 0;
            }
            return _index < _records.Length ? _records[_index++] : null;
        }
    }
}
