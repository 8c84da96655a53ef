/*
 * Names the data-template levels; none, DataList, DataTable and DataItem alias None, Table, Row
 * and Column.
 */
namespace misaFen
{
	internal enum ContentItemDataTemplate
	{
		None = 0,
		Table = 1,
		Row = 2,
		Column = 3,
		none = None,
		DataList = Table,
		DataTable = Row,
		DataItem = Column
	}
}
