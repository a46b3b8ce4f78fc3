/// <summary>
/// Pairs a town specialty with an enabled flag that starts out true.
/// </summary>
public class TownSpecialtyDef
{
	public TownSpecialty specialty;

	public bool enabled;

	public TownSpecialtyDef(TownSpecialty assignedSpecialty)
	{
		specialty = assignedSpecialty;
		enabled = true;
	}
}
