/*
 * Providers throw this for their errors, and Program catches it when connecting.
 */
using System;

namespace Kernel
{
  //Ошибка провайдера данных
  public class ProviderException : Exception
  {
    public ProviderException(string aMessage)
      : base(aMessage)
    {
    }
  }
}
