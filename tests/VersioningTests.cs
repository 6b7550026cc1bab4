/*
 * Checks project versioning through AGP: with the general registry setting on, saves that change
 * the project add commits that can be counted and restored, and with the setting off neither
 * works. The first test turns the setting back off in finally so later tests do not inherit it.
 */
using System.IO;
using DORLERO;
using Xunit;

public class VersioningTests
{
	[Fact]
	public void SavedVersionsAreListedAndRestored()
	{
		AGP agp = Host.Start();
		Host.SetReg(Host.General, "UseProjectVersioning", "1");
		try {
			agp.AddProj("Versioned");
			string file = Path.Combine(Host.TempDir(), "versioned.amp");
			foreach (string table in new[] { "first", "second", "third" }) {
				agp.Project.DB.AddTable(table);
				agp.Save(file);
				Assert.Null(agp.ProjErr);
			}
			// A save with no new table leaves the count at three, as the asserts below show.
			agp.Save(file);
			Assert.Equal(3, agp.GetProjectCommits(file, 0));
			// The second argument caps the count, so 2 gives 2, while 0 and 10 both give all 3.
			Assert.Equal(2, agp.GetProjectCommits(file, 2));
			Assert.Equal(3, agp.GetProjectCommits(file, 10));
			// Item 3 is the oldest commit and item 1 the newest.
			string oldest = agp.Project.CommitItem(3).CommitId;
			Assert.Contains("versioned.amp saved on", agp.Project.CommitItem(1).Message);

			Assert.True(agp.ResetProjectToCommit(file, oldest));
			agp.DeleteProj();
			agp.Load(file, false);
			Assert.Equal(1, agp.Project.DB.TableCount);
			Assert.True(agp.Project.DB.TableExist("first"));

			// "head" restores the latest commit, bringing the third table back into the file.
			Assert.True(agp.ResetProjectToCommit(file, "head"));
			Assert.Contains("third", File.ReadAllText(file));
			// a restore that cannot write the project file leaves the history as it was
			using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
				Assert.False(agp.ResetProjectToCommit(file, oldest));
			agp.Project.DB.AddTable("fourth");
			agp.Save(file);
			Assert.Equal(4, agp.GetProjectCommits(file, 0));
			// An id that matches no commit is rejected.
			Assert.False(agp.ResetProjectToCommit(file, "0000000"));
		}
		finally {
			Host.SetReg(Host.General, "UseProjectVersioning", "0");
		}
	}

	[Fact]
	public void WithVersioningOffNothingIsListedOrRestored()
	{
		AGP agp = Host.Start();
		agp.AddProj("Plain");
		string file = Path.Combine(Host.TempDir(), "plain.amp");
		agp.Save(file);
		Assert.Equal(0, agp.GetProjectCommits(file, 0));
		Assert.False(agp.ResetProjectToCommit(file, "head"));
		// When the restore is refused, the reason is left in ProjErr.
		Assert.Equal("Project versioning is not enabled", agp.ProjErr);
	}
}
