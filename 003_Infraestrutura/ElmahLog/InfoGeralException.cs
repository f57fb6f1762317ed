/*
 * Message-only exception that InfoLog wraps to record general information in ELMAH.
 */
using System;

namespace Infraestrutura.ElmahLog
{
    public class InfoGeralException: Exception
    {
        public InfoGeralException(string mensagem)
            : base(mensagem)
        {
        }
    }
}
