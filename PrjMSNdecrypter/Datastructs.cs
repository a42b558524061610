/*
 * Declares two int-backed enums, one for file structure kinds and one for content type codes.
 */
namespace PrjMSNdecrypter
{
	public enum TFileStruct : int {
		StructVide=0,
		Struct310A=1,
	}
	public enum TType : int {
		Inconnu=0,
		Smiley=2,
		Avatar=3,
		Background=5,
		DeluxeDisplayPictures=7,
		Winks=8,
		History_map=9,
	}
}
