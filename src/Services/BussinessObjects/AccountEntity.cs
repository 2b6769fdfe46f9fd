/*
 * Holds an account number fixed at construction and shows it as decimal text; with no setter, an
 * instance never changes.
 */
namespace Obritix.MAXState.Services.BussinessObjects
{
    public class AccountEntity: ServiceEntity
    {
        private uint _id;

        public uint Id {
            get {
                return _id;
            }
        }

        public AccountEntity(uint id)
        {
            _id = id;
        }

        public override string ToString()
        {
            return _id.ToString();
        }
    }
}
