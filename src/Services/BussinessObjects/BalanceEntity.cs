/*
 * Holds a current balance fixed at construction; ToString formats the number with the current
 * culture, and nothing changes it afterward.
 */
namespace Obritix.MAXState.Services.BussinessObjects
{
    public class BalanceEntity: ServiceEntity
    {
        private double _current;

        public double Current {
            get {
                return _current;
            }
        }

        public BalanceEntity(double current)
        {
            _current = current;
        }

        public override string ToString()
        {
            return _current.ToString();
        }
    }
}
