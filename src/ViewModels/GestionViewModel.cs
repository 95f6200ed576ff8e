using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using VelroTia.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelroTia.ViewModels
{
    public class GestionViewModel : INotifyPropertyChanged
    {
        #region PropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PropertyChangedEvent;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            if (PropertyChangedEvent != null)
            {
                PropertyChangedEvent(this, EventArgs.Empty);
            }
        }

        #endregion

        #region variables globales del formulario
        private bool _isBusy;
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; NotifyPropertyChanged("IsBusy"); } }

        private bool _esCompromisoPago;
        public bool EsCompromisoPago { get { return _esCompromisoPago; } set { _esCompromisoPago = value; NotifyPropertyChanged("EsCompromisoPago"); } }

        private bool _EsPago;
        public bool EsPago { get { return _EsPago; } set { _EsPago = value; NotifyPropertyChanged("EsPago"); } }

        private decimal _minimoPago;
        public decimal MinimoPago { get { return _minimoPago; } set { _minimoPago = value; NotifyPropertyChanged("MinimoPago"); } }

        private DateTime _FechaMinima;
        public DateTime FechaMinima { get { return _FechaMinima; } set { _FechaMinima = value; NotifyPropertyChanged("FechaMinima"); } }

        private DateTime _FechaMaxima;
        public DateTime FechaMaxima { get { return _FechaMaxima; } set { _FechaMaxima = value; NotifyPropertyChanged("FechaMaxima"); } }

        private bool _EsActualizacion;
        public bool EsActualizacion { get { return _EsActualizacion; } set { _EsActualizacion = value; NotifyPropertyChanged("EsActualizacion"); } }

        private bool _EsDiferimiento;
        public bool EsDiferimiento { get { return _EsDiferimiento; } set { _EsDiferimiento = value; NotifyPropertyChanged("EsDiferimiento"); } }

        private List<string> _tipoReferencia;
        public List<string> TipoReferencia { get => _tipoReferencia; set { _tipoReferencia = value; NotifyPropertyChanged("TipoReferencia"); } }

        #endregion

        #region Metodos y eventos del formulario

        private static string EscapaSql(object valor)
        {
            return valor == null ? null : valor.ToString().Replace("'", "''");
        }

        public async Task<Location> ObtenerUbicacionActual()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Default, new TimeSpan(0, 0, 45));
                var location = await Geolocation.GetLocationAsync(request);

                if (location != null)
                {
                    Debug.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    return location;
                }
                else
                {
                    return null;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                return null;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                return null;
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                return null;
            }
            catch (Exception ex)
            {
                // Unable to get location
                return null;
            }

        }

        public async Task<string> ConsultaWebService(string sql, int operaicon, string ip)
        {
            string url = "http://" + ip + ":8080/COBRAXServices/Service1.svc/ExecuteQuery?sql=" + Uri.EscapeDataString(sql ?? "") + "&operacion=" + operaicon + "";
            try
            {
                if (CheckInternet(ip))
                {
                    using (WebClient client = new WebClient())
                    {
                        string text = await client.DownloadStringTaskAsync(url);
                        return text;
                    }
                }
                else
                {
                    return "ERROR Internet";
                }

            }
            catch (Exception)
            {
                return "ERROR WebService";
            }
        }

        public async Task<List<CarteraModel>> ConsultaInfo(string sql, int operaicon, string ip)
        {
            List<CarteraModel> registros;
            string url = "http://" + ip + ":8080/COBRAXServices/Service1.svc/ExecuteQuery?sql=" + Uri.EscapeDataString(sql ?? "") + "&operacion=" + operaicon + "";
            using (WebClient client = new WebClient())
            {
                string text = await client.DownloadStringTaskAsync(url);
                registros = JsonConvert.DeserializeObject<List<CarteraModel>>(text);
                return registros;
            }
        }

        private ClienteModel _clienteInfo;
        public ClienteModel ClienteInfo { get { return _clienteInfo; } set { _clienteInfo = value; NotifyPropertyChanged("ClienteInfo"); } }

        private ObservableCollection<CarteraModel> _carteraInfo;
        public ObservableCollection<CarteraModel> CarteraInfo { get { return _carteraInfo; } set { _carteraInfo = value; NotifyPropertyChanged("CarteraInfo"); } }

        public async Task<List<GestionesModel>> FechasPagoGestiones()
        {
            List<GestionesModel> fPagos;

            fPagos = await App.Database.GetGestionesFechasPagos();
            return fPagos;

        }

        public bool CheckInternet(string ip)
        {
            bool varCheck = false;
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                Ping pingSender = new Ping();
                PingOptions options = new PingOptions();

                // Use the default Ttl value which is 128,
                // but change the fragmentation behavior.
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout = 200;
                if (!String.IsNullOrEmpty(ip))
                {
                    PingReply reply = pingSender.Send(ip, timeout, buffer, options);

                    if (reply.Status == IPStatus.Success)
                    {
                        varCheck = true;
                    }
                    else
                    {
                        varCheck = false;
                    }
                }
                else
                {
                    varCheck = false;
                }

            }
            else
            {
                varCheck = false;
            }
            return varCheck;
        }

        public async Task<List<string>> MinimoCobrar(string codigo)
        {
            List<string> refinanciar;

            refinanciar = await App.Database.GetMinimoCobrar(codigo);
            return refinanciar;
        }

        public async Task<string> SincronizaGestion(string ip, GestionesModel objGestiones)
        {
            string resultado;
            string cadena;
            try
            {
                if (CheckInternet(ip))
                {
                    List<ClienteModel> a = new List<ClienteModel>();

                    a = await App.Database.GetClientes();
                    if (a != null)
                    {
                        foreach (var b in a)
                        {
                            cadena = string.Format("INSERT INTO CLIENTE(CODIGO_PERSONA , APELLIDOS , NOMBRES , DIRECCION, FECHA_ULT_LLAMADA, EMPRESA , TIPO_COMPROBANTE, CODIGO_COMPROBANTE , FECHA_TRANSACCION , ADICIONADO_POR) VALUES ('{0}','{1}','{2}','{3}',CONVERT(DATETIME,'" + b.FECHA_ULT_LLAMADA + "',103),{4},'{5}','{6}',CONVERT(DATETIME,'" + b.FECHA_TRANSACCION + "',103),'{7}')", EscapaSql(b.CODIGO_PERSONA), EscapaSql(b.APELLIDOS), EscapaSql(b.NOMBRES), EscapaSql(b.DIRECCION), b.EMPRESA, EscapaSql(b.TIPO_COMPROBANTE), EscapaSql(b.CODIGO_COMPROBANTE), EscapaSql(b.ADICIONADO_POR));
                            await ConsultaWebService(cadena, 2, ip);
                            Debug.WriteLine("Cadena Ejucutada= " + cadena);
                        }
                    }
                    else
                    {
                        Debug.WriteLine("Cliente vacio");
                    }
                    List<CuotasModel> d = new List<CuotasModel>();
                    d = await App.Database.GetCuotas();
                    if (d != null)
                    {
                        foreach (var b in d)
                        {
                            cadena = "UPDATE CUOTAS_PROYECTADAS SET VALOR_PAGADO = " + b.VALOR_PAGADO + ", NRO_AMORT_CAPITAL_PAGADO = " + b.NRO_AMORT_CAPITAL_PAGADO + ", INT_PAGADO = " + b.INT_PAGADO + ", IVA_INTERES_PAGADO =  " + b.IVA_INTERES_PAGADO + ", SALDO_FINANCIADO = " + b.SALDO_FINANCIADO + " WHERE CODIGO_UNIVERSAL LIKE '%" + EscapaSql(b.CODIGO_UNIVERSAL) + "%'";
                            await ConsultaWebService(cadena, 2, ip);
                            Debug.WriteLine("Cadena Ejucutada= " + cadena);
                        }
                    }
                    else
                    {
                        Debug.WriteLine("Cuotas vacio");
                    }
                    cadena = string.Format("INSERT INTO GESTIONES(CODIGO_EMPRESA , CODIGO_COMPROBANTE , TIPO_COMPROBANTE , CODIGO_TIPO_GESTION , AREA , CODIGO_TIPO_PERSONA , CODIGO_PERSONA , ES_CLIENTE_UBICADO , OBSERVACIONES , FECHA_ADICION , ADICIONADO_POR , TELEFONO_CONTACTO , FECHA_COMPROMISO_PAGO , VALOR_COBRADO , FECHA_TRANSACCION , ESTADO_SINCRONIZADO , ORIGEN_GESTIONES, TIPO , CODIGO_USUARIO_GESTION , LATITUD_GES , LONGITUD_GES , CONTACTO_GES , PORC_BATERIA_GES) VALUES ({0},'{1}','{2}','{3}','{4}','{5}','{6}',{7},'{8}',CONVERT(DATETIME,'" + objGestiones.FECHA_ADICION + "',103),'{9}','{10}',CONVERT(DATETIME,'" + objGestiones.FECHA_COMPROMISO_PAGO + "',103),{11},CONVERT(DATETIME,'" + objGestiones.FECHA_TRANSACCION + "',103),'{12}','{13}' ,'{14}','{15}', '{16}',{17},{18},'{19}','{20}')", objGestiones.CODIGO_EMPRESA, EscapaSql(objGestiones.CODIGO_COMPROBANTE), EscapaSql(objGestiones.TIPO_COMPROBANTE), EscapaSql(objGestiones.CODIGO_TIPO_GESTION), EscapaSql(objGestiones.AREA), EscapaSql(objGestiones.CODIGO_TIPO_PERSONA), EscapaSql(objGestiones.CODIGO_PERSONA), objGestiones.ES_CLIENTE_UBICADO, EscapaSql(objGestiones.OBSERVACIONES), EscapaSql(objGestiones.ADICIONADO_POR), EscapaSql(objGestiones.TELEFONO_CONTACTO), objGestiones.VALOR_COBRADO, "SI", "APP_MOVIL", EscapaSql(objGestiones.TIPO), "", EscapaSql(objGestiones.CODIGO_USUARIO_GESTION), objGestiones.LATITUD_GES, objGestiones.LONGITUD_GES, EscapaSql(objGestiones.CONTACTO_GES), EscapaSql(objGestiones.PORC_BATERIA_GES));
                    await ConsultaWebService(cadena, 2, ip);
                    Debug.WriteLine("Cadena Ejucutada= " + cadena);
                    resultado = "OK";
                    return resultado;
                }
                else
                {
                    return "ERROR_INTERNET";
                }
            }
            catch (Exception)
            {
                resultado = "ERROR";
                return resultado;
            }

        }

        public async Task<int> CuentaCuotasDiferidas(string factura)
        {
            int resultado;

            resultado = await App.Database.GetCuentaCuotasDiferidas(factura);
            return resultado;
        }

        public async Task<string> SincronizaTelefono(string ip, TelefonosModel telefono)
        {
            string resultado;
            string cadena;

            try
            {
                if (CheckInternet(ip))
                {
                    cadena = "INSERT INTO TELEFONOS(NUMERO_TELEFONO , COD_CLIENTE , EMPRESA , DESCRIPCION , FECHA_ULT_LLAMADA , TCT_CODIGO_EMPRESA, TCT_CODIGO_TIPO_CONTACTO, ADICIONADO_POR , FECHA_ADICION , MODIFICADO_POR , NOMBRE_TABLA_ORIGEN, NOMBRE_CAMPO_ORIGEN , COD_GARANTE, ESTADO , ES_PRINCIPAL ) VALUES('" + EscapaSql(telefono.NUMERO_TELEFONO) + "','" + EscapaSql(telefono.COD_CLIENTE) + "'," + telefono.EMPRESA + ",'" + EscapaSql(telefono.DESCRIPCION) + "', CONVERT(DATETIME,'" + telefono.FECHA_ULT_LLAMADA + "',103), " + telefono.TCT_CODIGO_EMPRESA + "," + telefono.TCT_CODIGO_TIPO_CONTACTO + ",'" + EscapaSql(telefono.ADICIONADO_POR) + "', CONVERT(DATETIME,'" + telefono.FECHA_ADICION + "',103) ,'" + EscapaSql(telefono.MODIFICADO_POR) + "','" + EscapaSql(telefono.NOMBRE_TABLA_ORIGEN) + "', '" + EscapaSql(telefono.NOMBRE_CAMPO_ORIGEN) + "', '" + EscapaSql(telefono.COD_GARANTE) + "' , '" + EscapaSql(telefono.ESTADO) + "', '" + EscapaSql(telefono.ES_PRINCIPAL) + "')";
                    await ConsultaWebService(cadena, 2, ip);
                    Debug.WriteLine("Cadena Ejecutada= " + cadena);
                    resultado = "OK";
                    return resultado;
                }
                else
                {
                    return "ERROR_INTERNET";
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                resultado = "ERROR";
                return resultado;
            }
        }

        public async Task<string> SincronizaDiferidas(string ip, string factura)
        {
            string resultado;
            string cadena;

            try
            {
                if (CheckInternet(ip))
                {
                    List<CuotasModel> a = new List<CuotasModel>();
                    a = await App.Database.GetCuotasDifiriendo(factura);

                    if (a != null)
                    {
                        foreach (var item in a)
                        {
                            cadena = string.Format("INSERT INTO CUOTAS_PROYECTADAS(EMPRESA , TIPO_COMPROBANTE , CÓDIGO_COMPROBANTE , SERIE , CÓDIGO_PERSONA , NUMERO_CUOTA , PARCIALIDAD , IMPORTANCIA_SEGURO_DESGRAVAMEN , EDITAR , DIVIDENDO , PORCENTAJE_INTERES , CODIGO_UNIVERSAL , FECHA_PAGO , IMP10 , VALOR_PAGADO , IVA_IMPORTE_PAGADO , NRO_AMORT_CAPITAL_PAGADO , INT_PAGADO , IVA_INTERES_PAGADO , MORA_PRINCIPAL_PAGADO , IVA_MORA_CAPITAL_PAGADO , MORA_INTERES_PAGADO , IVA_MORA_INTERES_PAGADO , CUOTA_CANCELADA , FECHA_GRABACION , HORA_INICIO , HORA_FINAL , OPERACION_HECHA , MOTIVO , CONCILIABLE , REFERENCIA , FECHA_TRANSACCION , ADICIONADO_POR , FECHA_MODIFICACION , MODIFICADO_POR , SALDO_FINANCIADO , DIAS_GRACIA , FECHA_VENCIMIENTO_CUOTA , ACTIVO , FECHA_APROBACION , APROBADO_POR , MODULOS , ESTADO , ESTADO_CUOTA , FECHA_VENCIMIENTO , CÓDIGO_TIPO_FINANCIERO_CARTERA) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}', '{17}', '{18}', '{19}', '{20}', '{21}', '{22}', '{23}', '{24}', '{25}', '{26}', '{27}', '{28}', '{29}', '{30}', '{31}', '{32}', '{33}', '{34}', '{35}', '{36}', '{37}', '{38}', '{39}', '{40}', '{41}', '{42}', '{43}', '{44}', '{45}')", item.EMPRESA, item.TIPO_COMPROBANTE, item.CODIGO_COMPROBANTE, item.SERIE, item.CODIGO_PERSONA, item.NUMERO_CUOTA, item.PARCIALIDAD, item.IMPORTANCIA_SEGURO_DESGRAVAMEN, item.EDITAR, item.DIVIDENDO, item.PORCENTAJE_INTERES, item.CODIGO_UNIVERSAL, item.FECHA_PAGO, item.IMP10, item.VALOR_PAGADO, item.IVA_IMPORTE_PAGADO, item.NRO_AMORT_CAPITAL_PAGADO, item.INT_PAGADO, item.IVA_INTERES_PAGADO, item.MORA_PRINCIPAL_PAGADO, item.IVA_MORA_CAPITAL_PAGADO, item.MORA_INTERES_PAGADO, item.IVA_MORA_INTERES_PAGADO, item.CUOTA_CANCELADA, DateTime.Now, item.HORA_INICIO, item.HORA_FINAL, item.OPERACION_HECHA, EscapaSql(item.MOTIVO), item.CONCILIABLE, EscapaSql(item.REFERENCIA), DateTime.Now, item.ADICIONADO_POR, item.FECHA_MODIFICACION, item.MODIFICADO_POR, item.SALDO_FINANCIADO, item.DIAS_GRACIA, item.FECHA_VENCIMIENTO_CUOTA, item.ACTIVO, item.FECHA_APROBACION, item.APROBADO_POR, item.MODULOS, item.ESTADO, item.ESTADO_CUOTA, item.FECHA_VENCIMIENTO, item.CODIGO_TIPO_FINANCIERO_CARTERA);

                            await ConsultaWebService(cadena, 2, ip);

                            Debug.WriteLine("Cadena Ejecutada= " + cadena);

                        }
                        resultado = "OK";
                        return resultado;
                    }
                    else
                    {
                        return "ERROR_CUOTAS";
                    }
                }
                else
                {
                    return "ERROR_INTERNET";
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                resultado = "ERROR";
                return resultado;
            }
        }

        public int Bateria()
        {
            return (int)(Battery.ChargeLevel * 100);
        }

        #endregion
    }
}
