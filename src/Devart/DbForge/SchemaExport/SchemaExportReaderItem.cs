/*
 * A tagged value handed out by a schema export reader, in which ItemType says which one payload is
 * set. Each constructor fills that payload and resets the others to null or the NUL char. Text and
 * statement items use TextData, a Char item uses Char, and a Data item uses the object row. A
 * new-table item pairs the table with its validated name, which is also held in TextData.
 * Consumers should switch on ItemType before reading any payload.
 */
namespace Devart.DbForge.SchemaExport
{
    public struct SchemaExportReaderItem
    {
        private readonly ReaderItemType itemType;
        private readonly string textData;

        private readonly IDbTable itemTable;
        private readonly object[] data;
        private readonly char c;

        /// <summary>
        /// Any item type can be passed here, including Statement, so this constructor and the
        /// string one can build equal values; text defaults to null.
        /// </summary>
        public SchemaExportReaderItem(ReaderItemType itemType, string text = null)
        {
            this.itemType = itemType;
            this.textData = text;

            this.data = null;
            this.itemTable = null;
            this.c = '\0';
        }

        public SchemaExportReaderItem(string statement)
        {
            this.itemType = ReaderItemType.Statement;
            this.textData = statement;

            this.data = null;
            this.itemTable = null;
            this.c = '\0';
        }

        public SchemaExportReaderItem(char c)
        {
            this.itemType = ReaderItemType.Char;
            this.c = c;

            this.textData = null;
            this.data = null;
            this.itemTable = null;
        }

        public SchemaExportReaderItem(object[] data)
        {
            this.itemType = ReaderItemType.Data;
            this.data = data;

            this.textData = null;
            this.itemTable = null;
            this.c = '\0';
        }

        /// <summary>
        /// The validated name goes into TextData, so for this item type TextData holds a table name
        /// rather than statement text.
        /// </summary>
        public SchemaExportReaderItem(IDbTable table, string validatedName)
        {
            this.itemType = ReaderItemType.NewTableDataInfo;
            this.data = null;
            this.itemTable = table;
            this.textData = validatedName;
            this.c = '\0';
        }

        public ReaderItemType ItemType
        {
            get { return itemType; }
        }

        public string TextData
        {
            get { return textData; }
        }

        public char Char
        {
            get { return c; }
        }

        public object[] Data
        {
            get { return data; }
        }

        public IDbTable Table
        {
            get { return itemTable; }
        }
    }
}
