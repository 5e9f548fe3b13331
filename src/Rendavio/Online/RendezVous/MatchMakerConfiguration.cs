/*
 * Two empty SimpleJSON.JSONClass subclasses that name clan data types.
 */
namespace Rendavio.Online.RendezVous
{
	public class ClanInfo : SimpleJSON.JSONClass
	{
	}

	public class ClanProfile : SimpleJSON.JSONClass
	{
	}
}
