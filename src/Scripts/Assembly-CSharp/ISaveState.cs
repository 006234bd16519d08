// State that is written to and read back from a save file, in the save file's own order.
// SaveFileWriter.WriteList / SaveFileReader.ReadList call these for each element.
public interface ISaveState
{
	void Write(SaveFileWriter sfw);

	void Read(SaveFileReader sfr);
}
