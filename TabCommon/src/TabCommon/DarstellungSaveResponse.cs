/*
 * Holds the id returned by a save response.
 */
namespace TabCommon
{
    public class DarstellungSaveResponse
    {
        public int id { get; set; }
    }
}
