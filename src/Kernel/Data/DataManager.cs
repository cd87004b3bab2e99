/*
 * Only carries the DataModel it was constructed with, reachable through a provider's Owner.
 */
using Kernel.Description;

namespace Kernel.Data
{
  public class DataManager
  {
    public DataManager(DataModel aDataModel)
    {
      DataModel = aDataModel;
    }

    public DataModel DataModel { get; private set; }
  }
}
