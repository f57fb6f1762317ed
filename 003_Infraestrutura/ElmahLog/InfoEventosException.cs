/*
 * Message-only exception that InfoLog wraps to record event information in ELMAH.
 */
using System;

namespace Infraestrutura.ElmahLog
{
    public class InfoEventosException: Exception
    {
        public InfoEventosException(string mensagem)
            : base(mensagem)
        {
        }
    }
}
