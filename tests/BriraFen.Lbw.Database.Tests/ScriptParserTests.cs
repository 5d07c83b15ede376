/*
 * Checks ScriptParser on a script with leading, lowercase, padded, doubled and trailing GO lines,
 * plus GO inside a table name and a comment: exactly two parts remain, with their text intact.
 */
using BriraFen.Lbw.Database.Updater.Utility;
using Xunit;

namespace BriraFen.Lbw.Database.Tests
{
	public class ScriptParserTests
	{
		[Fact]
		public void TrenntNurAnZeilenMitGoUndLaesstLeereTeileWeg()
		{
			ScriptParser sparser = new ScriptParser("GO\nCREATE TABLE [GOAL] ([a] int)\n  go  \n\nGO\nINSERT INTO [GOAL] VALUES (1) -- GO\nGo");
			sparser.Parse();

			Assert.Equal(2, sparser.ScriptCollection.Count);
			Assert.Equal("CREATE TABLE [GOAL] ([a] int)", sparser.ScriptCollection[0].Script.Trim());
			Assert.Equal("INSERT INTO [GOAL] VALUES (1) -- GO", sparser.ScriptCollection[1].Script.Trim());
		}
	}
}
