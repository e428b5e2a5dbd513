using System;
using RalnoRa.Business.Brazil.Pix.Itau;
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Business.Brazil.Pix
{
    /// <summary>
    /// Chooses the bank API implementation from PixConfig.BankCode.
    /// </summary>
    public class PixApiFactory
    {
        /// <summary>
        /// Creates an instance of the <see cref="IPixApi"/> interface based on the provided Pix configuration.
        /// </summary>
        /// <param name="config">The Pix configuration used to determine the appropriate Pix API implementation.</param>
        /// <returns>An instance of the <see cref="IPixApi"/> interface.</returns>
        /// <exception cref="Exception">Thrown when the bank code in the configuration is not homologated.</exception>
        public virtual IPixApi Create(PixConfig config)
        {
            // 341 is the only bank code with an implementation; any other code throws.
            if (config.BankCode == 341)
            {
                return new PixApiItau(config);    
            }
            
            throw new Exception("Banco não homologado");
        }
    }
}
