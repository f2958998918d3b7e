/*
 * Generates synthetic NMR teaching datasets: a pulse nutation curve, PGSE and general-waveform
 * diffusion b values, a gradient calibration against a reference diffusion coefficient, an
 * attenuation design window, convection phase effects, and the conditioning of a discretised
 * inverse-Laplace kernel. Most public methods check their inputs with the shared guard helpers,
 * build point arrays, and return a result record. That record holds the inputs, derived values,
 * read-only points and paired English/Spanish caveat text. Several methods reuse PgseB for the
 * maximum b and FitExponential for a log-linear D estimate. Noise comes from a SeededNormal
 * created per call, so the same arguments and seed reproduce the same curve, and no state is
 * shared between calls.
 */
namespace PelbeTor.Academy.Core;

public static class TeachingSimulations {
    /// <summary>
    /// Angular gyromagnetic ratio, so gamma times G in T/m times seconds gives q in rad/m, and q^2
    /// times seconds gives b in s/m^2.
    /// </summary>
    public const double Gamma1H = 267_522_187.44; // rad s^-1 T^-1

    public const string ScientificStatus = "synthetic-education-only";

    /// <summary>
    /// The curve is sin(pi*x/(2*P90)), which peaks at P90, has its 180° null at 2*P90 and its 360°
    /// null at 4*P90. The supplied P180 is only compared with 2*P90. With the defaults, 22 against
    /// 22 matches, while 22.2 fails because the tolerance is 1% of P90 (0.11 µs).
    /// </summary>
    public static PulseCalibrationResult PulseCalibration(double p180Microseconds = 22.0, double trueP90Microseconds = 11.0, double noisePercent = 0.0, int seed = 1729) {
        Positive(p180Microseconds, nameof(p180Microseconds)); Positive(trueP90Microseconds, nameof(trueP90Microseconds)); Noise(noisePercent);
        // The display range covers up to the 360° null, for example 44 µs for the default P90 of
        // 11 µs. Computed throws if the product overflows.
        var max = Computed(4.0 * trueP90Microseconds, "Pulse display range");
        var random = new SeededNormal(seed);
        // Points are spaced max/200 apart (0.22 µs by default) on a unit-amplitude signal. The
        // query is lazy, so random draws happen when ReadOnly materialises it once; enumerating it
        // again would draw different noise.
        var points = Enumerable.Range(0, 201).Select(i => { var x = max * i / 200.0; var clean = Math.Sin(Math.PI * x / (2.0 * trueP90Microseconds)); return new CurvePoint(x, clean + (noisePercent / 100.0) * random.Next()); });
        var implied = 2.0 * trueP90Microseconds;
        // Arguments in order are the input echo, the P90 derived from the user's P180 (half of
        // it), the true P90, the implied P180, the range, the match flag and the points.
        return new PulseCalibrationResult(new(p180Microseconds, trueP90Microseconds, noisePercent, seed), p180Microseconds / 2.0, trueP90Microseconds, implied, max, Math.Abs(p180Microseconds - implied) <= trueP90Microseconds * 0.01, ReadOnly(points),
            new("Synthetic signed nutation: the manually selected first non-zero null is assumed to be 180°. At unchanged RF power/offset/phase, P90=P180/2. The next 360° null is not P180. Experiment 1000 is the user's example label, not an acquisition command. No RF inhomogeneity, relaxation or power calibration is modelled.",
                "Nutación sintética con signo: se supone que el primer nulo no trivial seleccionado manualmente es 180°. A la misma potencia RF, frecuencia y fase, P90=P180/2. El siguiente nulo de 360° no es P180. Experimento 1000 es la etiqueta del ejemplo del usuario, no una orden de adquisición. Se omiten inhomogeneidad RF, relajación y calibración de potencia."));
    }

    // Standard rectangular-pulse PGSE b in SI units: b=q^2(Delta-delta/3).
    public static double PgseB(double gradientTeslaPerMetre, double deltaSeconds, double bigDeltaSeconds) {
        // Zero gradient is allowed and yields b=0, but both timings must be strictly positive.
        Nonnegative(gradientTeslaPerMetre, nameof(gradientTeslaPerMetre)); Positive(deltaSeconds, nameof(deltaSeconds)); Positive(bigDeltaSeconds, nameof(bigDeltaSeconds));
        if (bigDeltaSeconds < deltaSeconds) throw new ArgumentOutOfRangeException(nameof(bigDeltaSeconds), "PGSE lobes must not overlap: Delta >= delta.");
        // Example with G=0.42 T/m and delta=1.4 ms gives q = 267522187.44*0.42*0.0014 ≈ 157303
        // rad/m.
        var q = Computed(Gamma1H * gradientTeslaPerMetre * deltaSeconds, "Angular q");
        // Continuing that example with Delta=80 ms gives q^2 ≈ 2.474e10 and Delta-delta/3 ≈
        // 0.07953 s, so b ≈ 1.968e9 s/m^2.
        return Computed(q * q * (bigDeltaSeconds - deltaSeconds / 3.0), "PGSE b");
    }

    /// <summary>
    /// Treats the waveform as consecutive piecewise-constant effective gradients. Integrating
    /// q(t)^2 over each segment in order accumulates b, and the echo counts as balanced when the
    /// final q returns to zero.
    /// </summary>
    public static GradientWaveformResult SequenceB(IReadOnlyList<EffectiveGradientSegment> segments, bool requireBalancedEcho = true) {
        ArgumentNullException.ThrowIfNull(segments); if (segments.Count == 0) throw new ArgumentException("At least one segment is required.", nameof(segments));
        // The variable phase holds the accumulated angular q at the start of the current segment.
        // phaseScale records the largest |q| reached, which sets the relative balance tolerance.
        double phase = 0, b = 0, duration = 0, phaseScale = 0;
        foreach (var segment in segments) {
            ArgumentNullException.ThrowIfNull(segment);
            Positive(segment.DurationSeconds, nameof(segment.DurationSeconds)); Finite(segment.EffectiveGradientTeslaPerMetre, nameof(segment.EffectiveGradientTeslaPerMetre));
            var d = segment.DurationSeconds; var dq = Computed(Gamma1H * segment.EffectiveGradientTeslaPerMetre, "Angular q rate");
            // Exact integral of q0^2+2*q0*r*t+r^2*t^2 across the shifted segment.
            b += phase * phase * d + phase * dq * d * d + dq * dq * d * d * d / 3.0;
            // q is advanced only after the b term, because the integral needs the segment's
            // starting q. Example: +G for d then -G for d gives q back to 0 and b = 2*r^2*d^3/3,
            // with r^2*d^3/3 from each lobe.
            phase = Computed(phase + dq * d, "Accumulated angular q"); phaseScale = Math.Max(phaseScale, Math.Abs(phase)); duration += d;
        }
        // The returned values are discarded; these calls only throw if b or the duration became
        // non-finite.
        Computed(b, "Sequence b"); Computed(duration, "Sequence duration");
        // The tolerance is relative to the peak |q| with a floor of 1 rad/m. Rounding left over
        // from large lobes therefore still counts as balanced.
        bool balanced = Math.Abs(phase) <= 1e-10 * Math.Max(1.0, phaseScale);
        if (requireBalancedEcho && !balanced) throw new ArgumentException("The effective waveform is not balanced at the echo.", nameof(segments));
        // The extra note is non-empty only when the waveform is unbalanced, which can reach the
        // result only when requireBalancedEcho is false.
        string englishBalance = balanced ? "" : " The waveform is unbalanced: this b integral alone does not predict the echo signal; residual spatial phase must also be treated.";
        string spanishBalance = balanced ? "" : " La forma de gradiente está desequilibrada: esta integral b por sí sola no predice el eco; hay que tratar también la fase espacial residual.";
        return new GradientWaveformResult(b, phase, duration, balanced,
            new("b=integral q(t)^2 dt, q=gamma integral G_eff dt; SI units and angular gamma. Free Gaussian diffusion, ideal instantaneous RF/coherence changes and a balanced echo. Actual sequence timing, RF and auxiliary gradients must be supplied; p30/d20/d5 are not universal delta/Delta aliases." + englishBalance,
                "b=integral q(t)^2 dt, q=gamma integral G_eff dt; unidades SI y gamma angular. Difusión gaussiana libre, cambios RF/coherencia instantáneos ideales y eco equilibrado. Hay que introducir tiempos, RF y gradientes auxiliares de la secuencia real; p30/d20/d5 no equivalen universalmente a delta/Delta." + spanishBalance));
    }

    /// <summary>
    /// The delta and Delta arguments are validated inside PgseB after conversion to seconds. The
    /// nominal and true b differ by the square of the gradient ratio.
    /// </summary>
    public static GradientCalibrationResult GradientCalibration(double nominalMaxGradientMilliTeslaPerMetre = 420.0, double deltaMilliseconds = 1.4, double bigDeltaMilliseconds = 80.0, double referenceDiffusion1E9 = 0.8, double actualToNominalGradientRatio = 1.10, double noisePercent = 0.0, int seed = 1730) {
        Positive(nominalMaxGradientMilliTeslaPerMetre, nameof(nominalMaxGradientMilliTeslaPerMetre)); Positive(referenceDiffusion1E9, nameof(referenceDiffusion1E9)); Positive(actualToNominalGradientRatio, nameof(actualToNominalGradientRatio)); Noise(noisePercent);
        // Checked again after scaling, because multiplying by 1e-9 could underflow a tiny positive
        // input to zero.
        var referenceSi = referenceDiffusion1E9 * 1e-9; Positive(referenceSi, nameof(referenceDiffusion1E9));
        var bMax = PgseB(nominalMaxGradientMilliTeslaPerMetre * .001, deltaMilliseconds * .001, bigDeltaMilliseconds * .001);
        var random = new SeededNormal(seed);
        // Gradient fractions run from 8% to 96% over 24 points, and b scales with the fraction
        // squared. The signal decays with the true b (1.21 times nominal at the default ratio of
        // 1.10), while the fit later sees only the nominal b.
        var points = Enumerable.Range(0, 24).Select(i => { var fraction = .08 + .88*i/23.0; var nominalB = bMax * fraction * fraction; var trueB = Computed(nominalB * actualToNominalGradientRatio * actualToNominalGradientRatio, "True b"); return new GradientPoint(fraction*100, nominalB, trueB, Math.Exp(-trueB*referenceSi) + noisePercent/100.0*random.Next()); }).ToArray();
        // Fitting against the nominal b makes the fitted D equal Dref times the ratio squared, for
        // example 0.8e-9*1.21 = 0.968e-9 m^2/s with no noise.
        var fit = FitExponential(points.Select(p=>p.BNominalSi).ToArray(), points.Select(p=>p.Signal).ToArray());
        // The gradient scale is sqrt(Dfit/Dref), for example sqrt(1.21) = 1.10. It stays null when
        // the fit produced no physical D.
        double? recovered = fit.DiffusionSi is { } dFit ? Math.Sqrt(Computed(dFit / referenceSi, "Recovered gradient squared scale")) : null;
        // Null fit values propagate through the lifted multiplications. The recovered scale times
        // the nominal maximum estimates the actual maximum gradient, for example 1.10*420 = 462
        // mT/m.
        return new(new(nominalMaxGradientMilliTeslaPerMetre, deltaMilliseconds, bigDeltaMilliseconds, referenceDiffusion1E9, actualToNominalGradientRatio, noisePercent, seed), actualToNominalGradientRatio, recovered, fit.DiffusionSi * 1e9, recovered * nominalMaxGradientMilliTeslaPerMetre, fit, ReadOnly(points),
            new("Synthetic standard at a specified reference D. With correct rectangular-PGSE timing, D fitted using nominal b equals Dref*(Gtrue/Gnominal)^2; the gradient scale is sqrt(Dfit/Dref). A 10% gradient-scale error causes 21% apparent-D error. This is not a real calibration: temperature/reference uncertainty, profile, convection and sequence-specific b must be checked separately. Positive-point log fitting can be biased by noise.",
                "Patrón sintético con D de referencia definido. Con tiempos PGSE rectangulares correctos, D ajustado con b nominal es Dref*(Greal/Gnominal)^2; la escala de gradiente es sqrt(Dfit/Dref). Un error del 10% en gradiente causa un error del 21% en D aparente. No es una calibración real: hay que comprobar temperatura/referencia, perfil, convección y b específico de la secuencia. El ajuste logarítmico de puntos positivos puede sesgarse con ruido."));
    }

    /// <summary>
    /// No random noise is added here; noisePercent only sets the sigma used in the detection
    /// threshold.
    /// </summary>
    public static AttenuationDesignResult AttenuationDesign(double gradientMilliTeslaPerMetre = 420.0, double deltaMilliseconds = 1.4, double bigDeltaMilliseconds = 80.0, double slowDiffusion1E9 = 0.45, double fastDiffusion1E9 = 1.4, double noisePercent = 1.0) {
        Positive(slowDiffusion1E9, nameof(slowDiffusion1E9)); Positive(fastDiffusion1E9, nameof(fastDiffusion1E9)); Noise(noisePercent); if (fastDiffusion1E9 < slowDiffusion1E9) throw new ArgumentOutOfRangeException(nameof(fastDiffusion1E9), "Fast D must be >= slow D.");
        var b = PgseB(gradientMilliTeslaPerMetre*.001, deltaMilliseconds*.001, bigDeltaMilliseconds*.001);
        // Thirty-three gradient percentages run from 0 to 100 in 3.125% steps, with b proportional
        // to the percentage squared. The slow and fast signals are noiseless exp(-bD).
        var points = Enumerable.Range(0,33).Select(i => { var p=100.0*i/32.0; var bi=b*Math.Pow(p/100,2); return new AttenuationPoint(p, bi, Math.Exp(-bi*slowDiffusion1E9*1e-9), Math.Exp(-bi*fastDiffusion1E9*1e-9)); }).ToArray();
        // The last point is at 100% gradient, so it carries the full b and the weakest signals.
        var max = points[^1]; var sigma = noisePercent/100.0;
        // With the defaults, b ≈ 1.968e9 gives a slow signal ≈ 0.412 (≤ 0.5, passes) and a fast
        // signal ≈ 0.064. That fast signal is above 3*0.01 and gives a signal-to-noise ratio of
        // about 6.4. The 1e-12 floor keeps the fast test meaningful when sigma is zero.
        return new(new(gradientMilliTeslaPerMetre, deltaMilliseconds, bigDeltaMilliseconds, slowDiffusion1E9, fastDiffusion1E9, noisePercent), b, max.SlowSignal, max.FastSignal, sigma>0 ? max.FastSignal/sigma : null, max.SlowSignal <= .5, max.FastSignal > Math.Max(3*sigma,1e-12), ReadOnly(points), new("Ideal rectangular PGSE only, S/S0=exp(-bD). The teaching window checks at least 50% slow-component attenuation and a fast-component signal above 3*noise; it is not an acquisition recommendation or statistical detection guarantee. Relaxation, convection, gradient shape, J and hardware duty cycle are omitted. Physical delta/Delta must be obtained from the actual pulse program.", "Sólo PGSE rectangular ideal, S/S0=exp(-bD). La ventana didáctica comprueba al menos 50% de atenuación del componente lento y señal rápida por encima de 3*ruido; no es una recomendación de adquisición ni una garantía estadística de detección. Se omiten relajación, convección, forma del gradiente, J y ciclo de trabajo. Delta/delta físicos deben obtenerse del programa de pulsos real."));
    }

    public static ConvectionResult Convection(double gradientMilliTeslaPerMetre = 420.0, double deltaMilliseconds = 1.4, double bigDeltaMilliseconds = 80.0, double diffusion1E9 = .8,
        double meanVelocityMicrometresPerSecond = 35.0, double velocityHalfWidthMicrometresPerSecond = 300.0, double noisePercent = 0.0, int seed = 1731) {
        Positive(diffusion1E9, nameof(diffusion1E9)); Finite(meanVelocityMicrometresPerSecond, nameof(meanVelocityMicrometresPerSecond)); Nonnegative(velocityHalfWidthMicrometresPerSecond, nameof(velocityHalfWidthMicrometresPerSecond)); Noise(noisePercent);
        var g=gradientMilliTeslaPerMetre*.001; var delta=deltaMilliseconds*.001; var bigDelta=bigDeltaMilliseconds*.001; var bMax=PgseB(g,delta,bigDelta);
        var random=new SeededNormal(seed); var s=noisePercent/100.0;
        var points=Enumerable.Range(0,65).Select(i=>{
            // The gradient fraction p runs 0..1 in 64 steps: b grows as p^2, while q grows
            // linearly with p.
            var p=i/64.0; var b=bMax*p*p; var q=Gamma1H*g*delta*p;
            // Velocities are converted from µm/s to m/s. At full gradient with the defaults, the
            // phase is 157303*0.08*35e-6 ≈ 0.44 rad.
            var phaseV=Computed(q*bigDelta*meanVelocityMicrometresPerSecond*1e-6, "Velocity phase");
            // With the default 300 µm/s half-width, the full-gradient phase is ≈ 3.78 rad. That is
            // past the first sinc node at pi, so the filtered signal changes sign there (sinc ≈
            // -0.157).
            var phaseW=Computed(q*bigDelta*velocityHalfWidthMicrometresPerSecond*1e-6, "Velocity-width phase");
            var att=Math.Exp(-b*diffusion1E9*1e-9); var spectral=Sinc(phaseW);
            // Four normal draws per point are taken in a fixed order: real, imaginary, filtered
            // real, filtered imaginary. Reordering them changes every later sample for a given
            // seed.
            var real=att*Math.Cos(phaseV)+s*random.Next(); var imaginary=att*Math.Sin(phaseV)+s*random.Next();
            var filteredReal=att*spectral*Math.Cos(phaseV)+s*random.Next(); var filteredImaginary=att*spectral*Math.Sin(phaseV)+s*random.Next();
            return new ConvectionPoint(p*100,b,q,att,real,imaginary,Math.Sqrt(real*real+imaginary*imaginary),filteredReal,filteredImaginary,Math.Sqrt(filteredReal*filteredReal+filteredImaginary*filteredImaginary));
        }).ToArray();
        // Both fits use magnitudes, which discard the velocity phase but keep the sinc attenuation
        // and the noise-floor bias.
        var commonFit=FitExponential(points.Select(p=>p.BSi).ToArray(), points.Select(p=>p.CommonVelocityMagnitude).ToArray());
        var wideFit=FitExponential(points.Select(p=>p.BSi).ToArray(), points.Select(p=>p.VelocityDispersionMagnitude).ToArray());
        // Flags any rise between consecutive points larger than 1e-10. A noiseless pure exp(-bD)
        // decay cannot produce one, but noise or a sinc side lobe can.
        bool wideSignalIncreases=points.Zip(points.Skip(1)).Any(pair=>pair.Item2.VelocityDispersionMagnitude>pair.Item1.VelocityDispersionMagnitude+1e-10);
        return new(new(gradientMilliTeslaPerMetre,deltaMilliseconds,bigDeltaMilliseconds,diffusion1E9,meanVelocityMicrometresPerSecond,velocityHalfWidthMicrometresPerSecond,noisePercent,seed),
            diffusion1E9,commonFit.DiffusionSi*1e9,wideFit.DiffusionSi*1e9,wideSignalIncreases,commonFit,wideFit,ReadOnly(points),
            new("Free Gaussian diffusion plus constant velocities during encoding. A common velocity changes phase exp(i*q*v*Delta), not noiseless magnitude. A uniform distribution [mean-a,mean+a] multiplies the complex signal by sinc(q*a*Delta), which can have nodes and side lobes; it is not a Gaussian velocity distribution. Its fitted monoexponential D is apparent, not the true diffusion. Real-channel and magnitude fits are different. Gaussian noise is added to each complex channel; magnitude introduces noise-floor bias. No convection-compensated pulse program is simulated.",
                "Difusión gaussiana libre y velocidades constantes durante la codificación. Una velocidad común cambia la fase exp(i*q*v*Delta), no la magnitud sin ruido. Una distribución uniforme [media-a,media+a] multiplica la señal compleja por sinc(q*a*Delta), con posibles nulos y lóbulos; no es una distribución gaussiana de velocidades. Su D monoexponencial es aparente. Ajustar parte real y magnitud no es equivalente. Se añade ruido gaussiano a cada canal complejo; la magnitud introduce sesgo de suelo de ruido. No se simula una secuencia compensada por convección."));
    }

    public static IltConditioningResult InverseLaplaceConditioning(double maxB1E9 = 3.0, int pointCount = 32, int diffusionBins = 40, double noisePercent = 1.0) {
        // A minimum of 4 points also keeps the pointCount-1 divisor in the b grid non-zero.
        Nonnegative(maxB1E9, nameof(maxB1E9)); Noise(noisePercent); if (pointCount is < 4 or > 128) throw new ArgumentOutOfRangeException(nameof(pointCount), "Use 4-128 observations.");
        if (diffusionBins is < 4 or > 128) throw new ArgumentOutOfRangeException(nameof(diffusionBins), "Use 4-128 diffusion bins.");
        // b is spaced linearly in units of 1e-9 s/m^2, so its product with D in 1e-9 m^2/s is
        // dimensionless.
        var b=Enumerable.Range(0,pointCount).Select(i=>maxB1E9*i/(pointCount-1)).ToArray();
        // D is log-spaced from 0.1 to 3 (0.1*30^1) across the bins.
        var d=Enumerable.Range(0,diffusionBins).Select(j=>.1*Math.Pow(30,j/(double)(diffusionBins-1))).ToArray();
        var k=new double[pointCount,diffusionBins];
        // Dividing by sqrt(N) makes each Gram entry an average over observations rather than a
        // sum.
        for(int i=0;i<pointCount;i++) for(int j=0;j<diffusionBins;j++) k[i,j]=Math.Exp(-b[i]*d[j])/Math.Sqrt(pointCount);
        var gram=new double[diffusionBins,diffusionBins];
        // Only the upper triangle is computed; each entry is mirrored because K^T K is symmetric.
        for(int a=0;a<diffusionBins;a++) for(int c=a;c<diffusionBins;c++){double s=0; for(int i=0;i<pointCount;i++) s+=k[i,a]*k[i,c]; gram[a,c]=gram[c,a]=s;}
        // The singular values of K are the square roots of the eigenvalues of K^T K. Small
        // negative eigenvalues from rounding are clamped to zero, and the list is truncated to
        // min(N, bins) because the rank cannot exceed that.
        var singular=SymmetricEigenvalues(gram).Select(e=>Math.Sqrt(Math.Max(0,e))).OrderByDescending(v=>v).Take(Math.Min(pointCount,diffusionBins)).ToArray();
        // The b=0 row makes every kernel entry in that row positive, so the largest singular value
        // is positive and normalized[0] is 1.
        var normalized=singular.Select(s=>s/singular[0]).ToArray();
        // At the default 1% noise, the rank counts relative singular values above 0.01. The
        // estimated list always keeps normalized[0]=1, so its last element is never empty.
        double cutoff=Math.Max(1e-7,noisePercent/100.0); int rank=normalized.Count(s=>s>cutoff); var estimated=normalized.Where(s=>s>1e-7).ToArray();
        // b is in 1e-9 units, so the D values 0.8, 0.9 and 0.85 are also in 1e-9 m^2/s.
        var candidates=b.Select(bi=>new IltCandidatePoint(bi,.5*Math.Exp(-bi*.8)+.5*Math.Exp(-bi*.9), Math.Exp(-bi*.85))).ToArray();
        double maxCandidateDifference=candidates.Max(p=>Math.Abs(p.TwoComponentSignal-p.SingleComponentSignal));
        // Arguments in order are the inputs, the raw and normalised singular values, the rank, the
        // bins beyond the rank, the 1e-7 floor, the resolved condition estimate (1 over the
        // smallest resolved value), the unresolved-tail flag, the largest candidate difference and
        // that difference per noise fraction.
        return new(new(maxB1E9,pointCount,diffusionBins,noisePercent),ReadOnly(singular),ReadOnly(normalized),rank,diffusionBins-rank,1e-7,1/estimated[^1],normalized.Any(s=>s<=1e-7),maxCandidateDifference,noisePercent>0 ? maxCandidateDifference/(noisePercent/100.0) : null,ReadOnly(candidates),
            new("Discrete point-mass kernel Kij=exp(-b_i*D_j)/sqrt(N), with 0.1-3 x10^-9 m2/s log grid. Singular values are estimated from a Jacobi eigensolve of K^T K. The tail below relative 1e-7 is unresolved: no exact full condition number is claimed. Effective rank uses max(noise fraction,1e-7) as an illustrative cutoff, not a noise-model-based resolution guarantee. Candidate decays compare two equal peaks at D=0.8/0.9 with one at 0.85. No inverse Laplace solver or regularization is performed.",
                "Núcleo discreto de masas puntuales Kij=exp(-b_i*D_j)/sqrt(N), malla logarítmica 0.1-3 x10^-9 m2/s. Valores singulares estimados con autovalores de K^T K mediante Jacobi. La cola relativa inferior a 1e-7 no está resuelta: no se afirma un número de condición completo exacto. El rango efectivo usa max(fracción de ruido,1e-7) como umbral ilustrativo, no como garantía de resolución. Se comparan dos picos iguales D=0.8/0.9 con uno en 0.85. No se ejecuta una ILT ni regularización."));
    }

    /// <summary>
    /// Fits ln(signal) linearly against b using only strictly positive signals. It returns a status
    /// string instead of throwing when too few points or a degenerate range prevents a fit.
    /// </summary>
    public static ExponentialFitResult FitExponential(IReadOnlyList<double> bSi, IReadOnlyList<double> signal) {
        ArgumentNullException.ThrowIfNull(bSi); ArgumentNullException.ThrowIfNull(signal); if (bSi.Count!=signal.Count) throw new ArgumentException("b and signal must have the same number of points.");
        var positive=new List<(double X,double Y)>(); int skipped=0;
        // b is scaled by 1e-9 to keep X near unity. Because slope = -D*1e9 on this scale, the
        // later -slope*1e-9 recovers D in SI units.
        for(int i=0;i<bSi.Count;i++){Nonnegative(bSi[i],nameof(bSi));Finite(signal[i],nameof(signal));if(signal[i]>0)positive.Add((bSi[i]*1e-9,signal[i]));else skipped++;}
        // With fewer than three positive points, all fitted values are null and the status records
        // why.
        if(positive.Count<3)return new(null,null,null,null,null,positive.Count,skipped,"insufficient_positive_points");
        double meanX=positive.Average(p=>p.X), meanLogY=positive.Average(p=>Math.Log(p.Y));
        // Non-finite sums indicate overflow from extreme inputs. They are reported as a status
        // rather than thrown.
        double sxx=positive.Sum(p=>(p.X-meanX)*(p.X-meanX)); if(!double.IsFinite(meanX)||!double.IsFinite(meanLogY)||!double.IsFinite(sxx))return new(null,null,null,null,null,positive.Count,skipped,"numerical_range_exceeded");
        // All positive points sharing nearly the same b leave the slope undefined.
        if(sxx<=1e-20)return new(null,null,null,null,null,positive.Count,skipped,"no_b_range");
        // The amplitude is exp of the log-scale intercept, which is the modelled signal at b=0.
        double sxy=positive.Sum(p=>(p.X-meanX)*(Math.Log(p.Y)-meanLogY)); double slope=sxy/sxx; double d=-slope*1e-9; double amplitude=Math.Exp(meanLogY-slope*meanX);
        // Residual and total are measured on the linear signal scale, so the reported R^2 is not
        // the one minimised by the log-space fit.
        double meanY=positive.Average(p=>p.Y); double residual=positive.Sum(p=>Math.Pow(p.Y-amplitude*Math.Exp(slope*p.X),2)); double total=positive.Sum(p=>Math.Pow(p.Y-meanY,2));
        if(!double.IsFinite(slope)||!double.IsFinite(amplitude)||amplitude<=0||!double.IsFinite(residual)||!double.IsFinite(total))return new(null,null,null,null,null,positive.Count,skipped,"numerical_range_exceeded");
        // A negative D is still returned as the raw slope, but DiffusionSi is null. In the status,
        // a negative D takes priority over skipped points. R^2 is null when the signal has no
        // variance.
        return new(d>=0?d:null,d,amplitude,total>1e-24?1-residual/total:null,Math.Sqrt(residual/positive.Count),positive.Count,skipped,d<0 ? "non_physical_negative_D" : skipped>0 ? "partial_positive_signal" : "ok");
    }

    /// <summary>
    /// Runs cyclic Jacobi rotations for at most 80 sweeps and returns only the diagonal
    /// eigenvalues, unsorted, working on a copy of the input.
    /// </summary>
    private static double[] SymmetricEigenvalues(double[,] original) {
        var a=(double[,])original.Clone(); int n=a.GetLength(0);
        for(int iter=0;iter<80;iter++){
            double off=0,diag=0; for(int i=0;i<n;i++){diag=Math.Max(diag,Math.Abs(a[i,i]));for(int j=i+1;j<n;j++)off=Math.Max(off,Math.Abs(a[i,j]));}
            // Stops once the largest off-diagonal entry is negligible relative to the largest
            // diagonal entry, with an absolute floor of 1.
            if(off<=1e-14*Math.Max(1,diag))break;
            for(int p=0;p<n;p++)for(int q=p+1;q<n;q++){double apq=a[p,q]; if(Math.Abs(apq)<=1e-16*Math.Max(1,diag))continue;
                // t is the smaller-magnitude root of t^2+2*tau*t-1=0, which keeps the rotation
                // angle at or below 45°. When tau is 0, CopySign gives +1 and t=1.
                double tau=(a[q,q]-a[p,p])/(2*apq); double t=Math.CopySign(1,tau)/(Math.Abs(tau)+Math.Sqrt(1+tau*tau));
                double c=1/Math.Sqrt(1+t*t), s=t*c;
                // The diagonal update uses the closed form a[p,p]-t*apq and a[q,q]+t*apq, so the
                // rotated pair is zeroed without forming full products.
                a[p,p]-=t*apq; a[q,q]+=t*apq; a[p,q]=a[q,p]=0;
                // Rows p and q were already handled above. Eigenvectors are not accumulated
                // because only the eigenvalues are needed.
                for(int r=0;r<n;r++) if(r!=p&&r!=q){double arp=a[r,p], arq=a[r,q]; a[r,p]=a[p,r]=c*arp-s*arq; a[r,q]=a[q,r]=s*arp+c*arq;}
            }
        }
        return Enumerable.Range(0,n).Select(i=>a[i,i]).ToArray();
    }
    /// <summary>
    /// A Taylor series near zero avoids the 0/0 of sin(x)/x at x=0.
    /// </summary>
    private static double Sinc(double x)=>Math.Abs(x)<1e-4 ? 1-x*x/6+x*x*x*x/120 : Math.Sin(x)/x;
    /// <summary>
    /// Copying to an array fixes the values, so lazy queries that draw random numbers run exactly
    /// once.
    /// </summary>
    private static IReadOnlyList<T> ReadOnly<T>(IEnumerable<T> values) => Array.AsReadOnly(values.ToArray());
    private static void Finite(double value,string name){ if(!double.IsFinite(value)) throw new ArgumentOutOfRangeException(name, "A finite value is required.");}
    private static void Positive(double value,string name){Finite(value,name); if(value<=0) throw new ArgumentOutOfRangeException(name, "A positive value is required.");}
    private static void Nonnegative(double value,string name){Finite(value,name); if(value<0) throw new ArgumentOutOfRangeException(name, "A nonnegative value is required.");}
    private static void Noise(double value){Nonnegative(value,"noisePercent"); if(value>100) throw new ArgumentOutOfRangeException("noisePercent", "Use 0-100 percent.");}
    private static double Computed(double value,string name){Finite(value,name); return value;}

    private sealed class SeededNormal {
        /// <summary>
        /// The xorshift state must be non-zero, so seed 0 is replaced by a constant. Negative seeds
        /// keep their bit pattern as an unsigned value.
        /// </summary>
        private uint state; public SeededNormal(int seed) { state=unchecked((uint)(seed==0 ? 0x6D2B79F5 : seed)); }
        /// <summary>
        /// A 13/17/5 xorshift step never reaches zero from a non-zero state. Mapping
        /// (state+1)/(2^32+1) keeps the result strictly inside (0,1), so Log never receives 0.
        /// </summary>
        private double Uniform() { unchecked { state^=state<<13; state^=state>>17; state^=state<<5; } return (state+1.0)/4294967297.0; }
        /// <summary>
        /// A Box–Muller cosine draw uses two uniforms per normal sample and discards the sine
        /// partner.
        /// </summary>
        public double Next() => Math.Sqrt(-2*Math.Log(Uniform()))*Math.Cos(2*Math.PI*Uniform());
    }
}
