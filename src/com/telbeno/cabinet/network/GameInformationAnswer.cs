/*
 * Wraps the array of game definitions; the array is null until set.
 */
namespace com.telbeno.cabinet.network {
    public class GameInformationAnswer {
        public GameDefinition[] games;
    }
}
