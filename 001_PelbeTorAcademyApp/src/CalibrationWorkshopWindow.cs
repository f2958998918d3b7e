/*
 * Builds a window of five tabbed numeric workshops, one per teaching simulation. Each tab is made
 * by Page, filled with input boxes by Field, and then wired by Controls, which runs its evaluation
 * lambda at once and again on every Calculate click. Each lambda reads the boxes, calls one
 * TeachingSimulations method, and stores the returned object in the page's Result. It also fills
 * the plot, the outcome cards and the assumptions line. PublishActiveContext turns the selected
 * tab's Result into JSON by reflection and raises TeachingContextChanged; editing any box clears
 * Result and publishes a null context until the next calculation.
 */
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using PelbeTor.Academy.Core;
using Microsoft.Win32;
namespace PelbeTor.Academy.App;

public sealed class CalibrationWorkshopWindow:AcademyWindow{
    /// <summary>
    /// Holds one tab's controls and the key-to-TextBox map. Result is the last successful
    /// simulation object, or null after an edit or a failed calculation; export and context
    /// publishing both read it.
    /// </summary>
    private sealed class WorkshopPage{
        public StackPanel Body{get;}=new(){Margin=new(20)};
        public WrapPanel Inputs{get;}=new();
        public StackPanel Results{get;}=new();
        public CurvePlot Plot{get;}=new();
        public TextBlock Assumptions{get;}=MainWindow.Text("",12,false);
        public Dictionary<string,TextBox> Fields{get;}=new();
        public object? Result{get;set;}
        /// <summary>
        /// Accepts either decimal separator by turning commas into dots and then parsing with the
        /// invariant culture, so "1,4" and "1.4" both give 1.4. NaN and infinities are rejected.
        /// The ArgumentException it throws is caught by CalculateNow and shown to the user with the
        /// message text.
        /// </summary>
        public double N(string key){
            if(!double.TryParse(Fields[key].Text.Trim().Replace(',','.'),NumberStyles.Float,CultureInfo.InvariantCulture,out double value)||!double.IsFinite(value))throw new ArgumentException("Invalid number: "+key);
            return value;
        }
        /// <summary>
        /// Builds on N, so the same parsing rules apply. It then requires a whole number within int
        /// range: 32 passes, while 32.5 or 3e10 throw ArgumentException.
        /// </summary>
        public int Integer(string key){
            double value=N(key);
            if(value!=Math.Truncate(value)||value<int.MinValue||value>int.MaxValue)throw new ArgumentException("An integer is required: "+key);
            return(int)value;
        }
    }
    /// <summary>
    /// The order of the items in this control matters, because PublishActiveContext maps the
    /// selected index to a laboratory name.
    /// </summary>
    private readonly TabControl tabs=new();
    /// <summary>
    /// The arguments are the laboratory name and a JSON context string. The string is null when the
    /// active tab has no current result.
    /// </summary>
    public event Action<string,string?>? TeachingContextChanged;
    /// <summary>Publishes the active workshop result. The result itself may be empty until Calculate.</summary>
    public void PublishActiveContext(){
        // Does nothing when no tab is selected or the selected tab does not carry a WorkshopPage
        // in its Tag.
        if(tabs.SelectedItem is not TabItem{Tag:WorkshopPage page})return;
        // Indexed by SelectedIndex, so these five names must stay in the same order as the Pulse,
        // Gradient, Design, Flow and Ilt calls in the constructor.
        string[] laboratories=["pulse-calibration","gradient-calibration","ramp-design","convection","ilt-conditioning"];
        string laboratory=laboratories[tabs.SelectedIndex];
        if(page.Result is null){TeachingContextChanged?.Invoke(laboratory,null);return;}
        // Reflection keeps this method independent of the concrete result types, but each of them
        // must expose properties named Parameters and Assumptions. First throws
        // InvalidOperationException if either is missing.
        PropertyInfo[] properties=page.Result.GetType().GetProperties();
        // Keeps strings and non-enumerable properties only, so curve and point arrays drop out of
        // the context. Parameters and Assumptions are left out here because they get their own
        // JSON fields.
        var values=properties
            .Where(x=>x.Name!="Parameters" && x.Name!="Assumptions" && (x.PropertyType==typeof(string)||!typeof(IEnumerable).IsAssignableFrom(x.PropertyType)))
            .ToDictionary(x=>x.Name,x=>x.GetValue(page.Result));
        // The as cast gives null if Assumptions has another type, and the null-conditional
        // accesses below then write a null assumptions field.
        var assumptions=properties.First(x=>x.Name=="Assumptions").GetValue(page.Result) as ScientificAssumptions;
        // The assumptions text follows the course language: English when CourseLanguage is "en",
        // and Spanish for any other value.
        string context=JsonSerializer.Serialize(new{
            schema="synthetic-teaching-simulation",course="native-workshop",laboratory,parameters=properties.First(x=>x.Name=="Parameters").GetValue(page.Result),
            results=values,assumptions=CourseLanguage=="en"?assumptions?.English:assumptions?.Spanish
        });
        TeachingContextChanged?.Invoke(laboratory,context);
    }
    public CalibrationWorkshopWindow(string language):base(language){
        Title=T("Taller numérico · PelbeTor Academy","Numeric workshop · PelbeTor Academy");
        DockPanel root=new(){Margin=new(23)};
        StackPanel intro=new();intro.Children.Add(MainWindow.Text(T("Provoca el error. Observa su consecuencia.","Create the error. Observe its consequence."),26,true));
        intro.Children.Add(MainWindow.Text(T("Simulaciones con parámetros conocidos y resultados calculados. Cada ejemplo indica la ecuación y sus supuestos.","Simulations with known parameters and calculated results. Each example states its equation and assumptions."),14,false));
        DockPanel.SetDock(intro,Dock.Top);root.Children.Add(intro);
        root.Children.Add(tabs);
        Content=root;
        // This call order fixes the tab indices that the laboratories array relies on.
        Pulse();Gradient();Design();Flow();Ilt();
        // SelectionChanged is a routed event and can bubble up from selectors inside the tab
        // content. The Source check makes sure that only a change of the tab itself republishes
        // the context.
        tabs.SelectionChanged+=(_,e)=>{if(ReferenceEquals(e.Source,tabs))PublishActiveContext();};
    }
    /// <summary>
    /// The body children are added as objective, explanation card, Inputs, Plot, Results,
    /// Assumptions. Controls later inserts its button row at index 3, which places it between
    /// Inputs and Plot.
    /// </summary>
    private WorkshopPage Page(string title,string objective,string why){
        WorkshopPage page=new();
        page.Body.Children.Add(MainWindow.Text(objective,19,true));
        page.Body.Children.Add(MainWindow.Card(MainWindow.Text(why,14,false),"#FFF3E7"));
        page.Body.Children.Add(page.Inputs);page.Body.Children.Add(page.Plot);page.Body.Children.Add(page.Results);page.Body.Children.Add(page.Assumptions);
        tabs.Items.Add(new TabItem{Header=title,Tag=page,Content=new ScrollViewer{Content=page.Body,VerticalScrollBarVisibility=ScrollBarVisibility.Auto}});
        return page;
    }
    /// <summary>
    /// Writes the default in invariant format, with a dot as separator, which N reads back
    /// unchanged. A repeated key replaces the map entry, but the older box stays visible.
    /// </summary>
    private void Field(WorkshopPage page,string key,string label,double value){
        StackPanel stack=new(){Width=184,Margin=new(0,0,17,12)};
        stack.Children.Add(MainWindow.Text(label,12,false));
        TextBox box=new(){Text=value.ToString(CultureInfo.InvariantCulture),ToolTip=label};
        page.Fields[key]=box;stack.Children.Add(box);page.Inputs.Children.Add(stack);
    }
    /// <summary>
    /// Must be called after every Field call for the page, because the TextChanged handlers are
    /// attached only to the boxes present at this moment.
    /// </summary>
    private void Controls(WorkshopPage page,Action evaluate){
        WrapPanel controls=new();
        Button calculate=new(){Content=T("Calcular","Calculate")};Button export=new(){Content=T("Exportar resultado JSON","Export result JSON")};
        calculate.Click+=(_,_)=>CalculateNow();export.Click+=(_,_)=>Export();
        controls.Children.Add(calculate);controls.Children.Add(export);
        page.Body.Children.Insert(3,controls);
        // Runs the first calculation so that each tab opens with results, before any TextChanged
        // handler exists.
        CalculateNow();
        foreach(TextBox box in page.Fields.Values)box.TextChanged+=(_,_)=>{
            // Any keystroke drops the result, so that an export or published context never pairs
            // an old result with changed inputs.
            page.Result=null;page.Results.Children.Clear();
            page.Results.Children.Add(MainWindow.Text(T("Parámetros modificados: pulsa Calcular para obtener un nuevo resultado.","Parameters changed: press Calculate for a new result."),14,false));
            page.Plot.Curves=[];page.Plot.InvalidateVisual();page.Assumptions.Text="";PublishActiveContext();
        };
        // Clears Results first, because evaluate appends Outcome cards and would otherwise stack
        // them onto the previous ones. Only ArgumentException and ArithmeticException are caught;
        // any other exception propagates. The context is published after both success and a caught
        // failure.
        void CalculateNow(){
            try{page.Results.Children.Clear();evaluate();page.Plot.InvalidateVisual();}
            catch(Exception ex) when(ex is ArgumentException or ArithmeticException){
                // On failure, the result, curves and assumptions are reset so that nothing from an
                // earlier run stays on screen next to the error message.
                page.Results.Children.Clear();page.Results.Children.Add(MainWindow.Text(T("Revisa los parámetros: ","Check the parameters: ")+ex.Message,14,false));page.Result=null;page.Plot.Curves=[];page.Plot.InvalidateVisual();page.Assumptions.Text="";
            }
            PublishActiveContext();
        }
        void Export(){
            // Export is silently ignored while there is no current result, for example right after
            // an edit.
            if(page.Result is null)return;
            SaveFileDialog dialog=new(){FileName="Academy-synthetic-example.json",Filter="JSON|*.json",OverwritePrompt=true};
            // A file that cannot be written, for lack of rights among other causes, is reported in a message.
            if(dialog.ShowDialog(this)==true){try{File.WriteAllText(dialog.FileName,JsonSerializer.Serialize(new{schema="synthetic-teaching-simulation",application="PelbeTor Academy",data=page.Result},CourseRepository.Json));}catch(Exception ex) when(ex is IOException or UnauthorizedAccessException){MessageBox.Show(this,ex.Message);}}
        }
    }
    /// <summary>
    /// A false pass uses the same background as the explanation card; null and true share the other
    /// colour.
    /// </summary>
    private void Outcome(WorkshopPage page,string text,bool? pass=null)=>page.Results.Children.Add(MainWindow.Card(MainWindow.Text(text,15,true),pass==false?"#FFF3E7":"#E7F4F0"));
    private void Assumptions(WorkshopPage page,ScientificAssumptions assumptions)=>page.Assumptions.Text=T("Supuestos: ","Assumptions: ")+(CourseLanguage=="en"?assumptions.English:assumptions.Spanish);
    /// <summary>
    /// Null values are shown as the not-recoverable text. Others are formatted with five
    /// significant digits in the current culture, so 11.0 appears as "11" and decimals use the
    /// local separator.
    /// </summary>
    private string F(double? value,string format="G5")=>value?.ToString(format,CultureInfo.CurrentCulture)??T("no recuperable","not recoverable");
    private void Pulse(){
        WorkshopPage page=Page(T("1 · Pulso de 90°","1 · 90° pulse"),T("Encontrar el primer nulo de 180° y comprobar P90 = P180 / 2.","Find the first 180° null and check P90 = P180 / 2."),
            T("Un nulo incorrecto o un espectro sin fase puede producir un P1 erróneo. En el ejemplo del experimento 1000: 22 µs / 2 = 11 µs. Después se comprueba el máximo de 90° a la misma potencia RF.","An incorrect null or an unphased spectrum can give the wrong P1. In the experiment 1000 example: 22 µs / 2 = 11 µs. Then verify the 90° maximum at the same RF power."));
        Field(page,"selected",T("Nulo seleccionado P180 / µs","Selected P180 null / µs"),22);Field(page,"truth",T("P90 conocido / µs","Known P90 / µs"),11);
        Field(page,"noise",T("Ruido / %","Noise / %"),0);
        Controls(page,()=>{
            var result=TeachingSimulations.PulseCalibration(page.N("selected"),page.N("truth"),page.N("noise"),1729);page.Result=result;
            page.Plot.XLabel=T("Duración del pulso / µs","Pulse duration / µs");page.Plot.Curves=[new CurvePlot.Series(T("Nutación con signo","Signed nutation"),result.Curve,"#086C69")];
            // The markers show the true 90° duration and the first 180° null, so a wrongly chosen
            // null such as 44 µs can be compared against both.
            page.Plot.Markers=[new(result.TrueP90Microseconds,"90°","#296FCE"),new(result.First180NullMicroseconds,"180°","#DB433B")];
            // SelectedNullIsFirst180 serves as the pass flag here, so a wrong null gets the
            // warning colour.
            Outcome(page,$"P90 = {F(result.P90FromSelectedNullMicroseconds)} µs · {T($"primer nulo = {F(result.First180NullMicroseconds)} µs · segundo nulo = {F(result.Next360NullMicroseconds)} µs",$"first null = {F(result.First180NullMicroseconds)} µs · second null = {F(result.Next360NullMicroseconds)} µs")}",result.SelectedNullIsFirst180);
            Outcome(page,result.SelectedNullIsFirst180?T("Has seleccionado el primer nulo de 180°.","You selected the first 180° null."):T("El nulo seleccionado no coincide con el primer 180°. Prueba 44 µs y observa por qué dividir entre dos falla.","The selected null does not match the first 180°. Try 44 µs and see why halving fails."),result.SelectedNullIsFirst180);
            Assumptions(page,result.Assumptions);
        });
    }
    private void Gradient(){
        WorkshopPage page=Page(T("2 · Gradiente","2 · Gradient"),T("Recuperar la escala del gradiente a partir de una señal del patrón.","Recover the gradient scale from a standard signal."),
            T("Si b se calcula con un gradiente nominal erróneo, todo el eje D queda sesgado aunque el ajuste sea perfecto. Se ajusta la atenuación del patrón con D de referencia a temperatura conocida; la escala es √(Dajustado/Dref).","If b uses the wrong nominal gradient, the whole D axis is biased even when the fit is perfect. Fit a standard attenuation with reference D at known temperature; the scale is √(Dfitted/Dref)."));
        Field(page,"g","Gnom / mT m⁻¹",420);Field(page,"delta","δ / ms",1.4);
        Field(page,"Delta","Δ / ms",80);Field(page,"d","Dref / 10⁻⁹ m² s⁻¹",.8);Field(page,"scale",T("Greal / Gnom","Gtrue / Gnom"),1.1);
        Field(page,"noise",T("Ruido / %","Noise / %"),0);Controls(page,()=>{
            var result=TeachingSimulations.GradientCalibration(page.N("g"),page.N("delta"),page.N("Delta"),page.N("d"),page.N("scale"),page.N("noise"),1730);page.Result=result;
            // Nominal b values are multiplied by 1e-9 to fit the axis unit, so 2.5e9 s m⁻² is
            // plotted at 2.5.
            page.Plot.XLabel="bnom / 10⁹ s m⁻²";page.Plot.Curves=[new CurvePlot.Series(T("Señal del patrón","Standard signal"),result.Points.Select(x=>new CurvePoint(x.BNominalSi*1e-9,x.Signal)).ToArray(),"#086C69")];
            Outcome(page,$"{T($"Escala recuperada = {F(result.RecoveredGradientScale)} · G recuperado = {F(result.RecoveredGradientMilliTeslaPerMetre)} mT/m",$"Recovered scale = {F(result.RecoveredGradientScale)} · recovered G = {F(result.RecoveredGradientMilliTeslaPerMetre)} mT/m")}");
            // The English and Spanish strings are joined with + rather than interpolation, but
            // they show the same two values.
            Outcome(page,T("D aparente con b nominal = "+F(result.NominalApparentDiffusion1E9)+" ×10⁻⁹ m²/s · R² = "+F(result.Fit.R2SignalSpace),"Apparent D with nominal b = "+F(result.NominalApparentDiffusion1E9)+" ×10⁻⁹ m²/s · R² = "+F(result.Fit.R2SignalSpace)));
            Assumptions(page,result.Assumptions);
        });
    }
    private void Design(){
        WorkshopPage page=Page(T("3 · δ y Δ","3 · δ and Δ"),T("Encontrar una ventana de atenuación que conserve información útil.","Find an attenuation window that retains useful information."),
            T("δ o Δ demasiado pequeños dejan una curva casi plana. Demasiado grandes hacen desaparecer el componente rápido bajo el ruido. Los nombres p30/d20 dependen del programa de pulsos; aquí usamos tiempos físicos PGSE ideales.","Small δ or Δ gives an almost flat curve. Large values erase the fast component below noise. The p30/d20 meanings depend on the pulse program; here we use ideal physical PGSE times."));
        Field(page,"g","Gmax / mT m⁻¹",420);Field(page,"delta","δ / ms",1.4);Field(page,"Delta","Δ / ms",80);
        Field(page,"slow",T("D lento / 10⁻⁹ m² s⁻¹","Slow D / 10⁻⁹ m² s⁻¹"),.45);Field(page,"fast",T("D rápido / 10⁻⁹ m² s⁻¹","Fast D / 10⁻⁹ m² s⁻¹"),1.4);Field(page,"noise",T("Ruido / %","Noise / %"),1);
        Controls(page,()=>{
            var result=TeachingSimulations.AttenuationDesign(page.N("g"),page.N("delta"),page.N("Delta"),page.N("slow"),page.N("fast"),page.N("noise"));page.Result=result;
            page.Plot.XLabel="G / %";page.Plot.Curves=new[]{new CurvePlot.Series(T("Lento","Slow"),result.Points.Select(x=>new CurvePoint(x.GradientPercent,x.SlowSignal)).ToArray(),"#086C69"),
                new CurvePlot.Series(T("Rápido","Fast"),result.Points.Select(x=>new CurvePoint(x.GradientPercent,x.FastSignal)).ToArray(),"#DF7142")};
            // Converts bmax from SI to units of 10⁹ s/m², in the same way as the gradient plot.
            Outcome(page,$"bmax = {F(result.BMaximumSi*1e-9)} ×10⁹ s/m² · {T("señal lenta final = "+F(result.SlowEndSignal)+" · rápida = "+F(result.FastEndSignal),"final slow signal = "+F(result.SlowEndSignal)+" · fast = "+F(result.FastEndSignal))}");
            // The window counts as a pass only when the slow signal is attenuated enough and the
            // fast one stays above the noise floor; if either flag is false, the card gets the
            // warning colour.
            Outcome(page,T($"Ventana didáctica: lento ≤ 50 %: {result.SlowAttenuatedEnough}; rápido > 3σ: {result.FastAboveNoiseFloor}; S/σ rápido = {F(result.FastSignalToNoise)}",$"Teaching window: slow ≤ 50%: {result.SlowAttenuatedEnough}; fast > 3σ: {result.FastAboveNoiseFloor}; fast S/σ = {F(result.FastSignalToNoise)}"),result.SlowAttenuatedEnough&&result.FastAboveNoiseFloor);
            Assumptions(page,result.Assumptions);
        });
    }
    private void Flow(){
        WorkshopPage page=Page(T("4 · Convección","4 · Convection"),T("Separar difusión, fase por flujo común y pérdida por dispersión de velocidades.","Separate diffusion, common-flow phase and velocity-dispersion loss."),
            T("La velocidad común rota la señal compleja y puede mantener su magnitud. Una distribución de velocidades produce desfase, nulos y lóbulos; un ajuste exponencial entonces devuelve un D aparente que no es difusión pura.","A common velocity rotates the complex signal and may preserve magnitude. A velocity distribution causes dephasing, nulls and lobes; an exponential fit then gives an apparent D that is not pure diffusion."));
        Field(page,"g","Gmax / mT m⁻¹",420);Field(page,"delta","δ / ms",1.4);Field(page,"Delta","Δ / ms",80);Field(page,"d","D / 10⁻⁹ m² s⁻¹",.8);
        Field(page,"mean",T("Velocidad común / µm s⁻¹","Common velocity / µm s⁻¹"),35);Field(page,"width",T("Semiancho velocidad / µm s⁻¹","Velocity half-width / µm s⁻¹"),300);
        Controls(page,()=>{
            var result=TeachingSimulations.Convection(page.N("g"),page.N("delta"),page.N("Delta"),page.N("d"),page.N("mean"),page.N("width"),0,1731);page.Result=result;
            // Three series on one axis compare pure diffusion, the real part under common flow,
            // and the magnitude under velocity dispersion.
            page.Plot.XLabel="G / %";page.Plot.Curves=new[]{new CurvePlot.Series(T("Difusión","Diffusion"),result.Points.Select(x=>new CurvePoint(x.GradientPercent,x.DiffusionSignal)).ToArray(),"#086C69"),
                new CurvePlot.Series(T("Flujo: real","Flow: real"),result.Points.Select(x=>new CurvePoint(x.GradientPercent,x.CommonVelocityReal)).ToArray(),"#6894D1"),
                new CurvePlot.Series(T("Dispersión: |S|","Dispersion: |S|"),result.Points.Select(x=>new CurvePoint(x.GradientPercent,x.VelocityDispersionMagnitude)).ToArray(),"#DF7142")};
            Outcome(page,T($"D verdadero = {F(result.TrueDiffusion1E9)} · D con |flujo común| = {F(result.CommonMagnitudeDiffusion1E9)} · D aparente con dispersión = {F(result.DispersionMagnitudeApparentDiffusion1E9)}",$"True D = {F(result.TrueDiffusion1E9)} · D from |common flow| = {F(result.CommonMagnitudeDiffusion1E9)} · apparent D with dispersion = {F(result.DispersionMagnitudeApparentDiffusion1E9)}"));
            Outcome(page,T($"¿Magnitud no monótona? {result.DispersionMagnitudeIsNonmonotonic}. Cambia Δ o el semiancho y compara; una dependencia con Δ por sí sola no demuestra convección.",$"Nonmonotonic magnitude? {result.DispersionMagnitudeIsNonmonotonic}. Change Δ or half-width and compare; Δ dependence alone does not prove convection."));
            Assumptions(page,result.Assumptions);
        });
    }
    private void Ilt(){
        WorkshopPage page=Page("5 · ILT",T("Ver por qué dos distribuciones diferentes pueden explicar casi la misma señal.","See why two different distributions can explain almost the same signal."),
            T("Las columnas exponenciales del núcleo se parecen mucho. Las direcciones con valores singulares pequeños amplifican el ruido; una curva bien ajustada no garantiza especies separadas. El ruido define qué parte del problema es resoluble.","Exponential kernel columns look alike. Small singular values amplify noise; a well-fitted curve does not guarantee separated species. Noise determines what part of the problem can be resolved."));
        Field(page,"b","bmax / 10⁹ s m⁻²",3);Field(page,"points",T("Puntos adquiridos","Acquired points"),32);Field(page,"bins",T("Bins de difusión","Diffusion bins"),40);Field(page,"noise",T("Ruido / %","Noise / %"),1);
        Controls(page,()=>{
            // Points and bins go through Integer, so a fractional count such as 32.5 stops the
            // calculation with a parameter message instead of being truncated.
            var result=TeachingSimulations.InverseLaplaceConditioning(page.N("b"),page.Integer("points"),page.Integer("bins"),page.N("noise"));page.Result=result;
            page.Plot.XLabel="b / 10⁹ s m⁻²";page.Plot.Curves=new[]{new CurvePlot.Series(T("Dos componentes","Two components"),result.CandidateCurves.Select(x=>new CurvePoint(x.B1E9,x.TwoComponentSignal)).ToArray(),"#086C69"),
                new CurvePlot.Series(T("Un componente","One component"),result.CandidateCurves.Select(x=>new CurvePoint(x.B1E9,x.SingleComponentSignal)).ToArray(),"#DF7142")};
            Outcome(page,T($"Rango efectivo = {result.EffectiveRank} · direcciones no resueltas = {result.UnresolvedDirections} · condición del subespacio resuelto = {F(result.ResolvedSubspaceConditionNumber)}",$"Effective rank = {result.EffectiveRank} · unresolved directions = {result.UnresolvedDirections} · resolved-subspace condition = {F(result.ResolvedSubspaceConditionNumber)}"));
            Outcome(page,T($"Diferencia máxima entre señales = {F(result.MaxCandidateSignalDifference)} · diferencia / ruido = {F(result.CandidateDifferenceToNoiseRatio)}. La regularización aporta hipótesis; no crea información medida.",$"Maximum signal difference = {F(result.MaxCandidateSignalDifference)} · difference / noise = {F(result.CandidateDifferenceToNoiseRatio)}. Regularization adds assumptions; it does not create measured information."));
            // A second plot is added to Results on each run; it does not pile up because
            // CalculateNow clears Results before evaluating. Indices start at 1, and Math.Max
            // clamps each relative singular value at 1e-16. A zero value therefore plots at -16
            // instead of negative infinity.
            CurvePlot singular=new(){XLabel=T("Índice singular","Singular index"),YLabel="log₁₀(σᵢ/σ₁)",
                Curves=[new CurvePlot.Series(T("Espectro singular","Singular spectrum"),result.RelativeSingularValues.Select((x,i)=>new CurvePoint(i+1,Math.Log10(Math.Max(x,1e-16)))).ToArray(),"#6894D1")]};
            page.Results.Children.Add(singular);Assumptions(page,result.Assumptions);
        });
    }
}
