// A system that keeps data in the save: SystemSave calls Sync on each registered saveable when
// saving or loading, then PostSync(true) after a save and PostSync(false) after a load.
public interface ISaveable
{
	void Sync(SaveHelper save);
	void PostSync(bool saved);
}
